/*
 * Plain data holder of three settable strings: Message, Action and Address.
 */
using System;
namespace Backgrounding.Messages
{
    public class BTReceiveMessage
    {
        public string Message { get; set; }
        public string Action { get; set; }
        public string Address { get; set; }
    }
}
