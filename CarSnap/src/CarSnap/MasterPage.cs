/*
 * Builds the menu as a ListView of four MasterPageItems, each with a title and the page type to
 * open. The list is exposed so the page that holds the menu can react when an item is selected.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace CarSnap
{
    /// <summary>
    /// The menu: MainPageCS pushes the page of the chosen item.
    /// </summary>
    public class MasterPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor; each selected item carries its TargetType.
        /// </summary>
        public ListView ListView { get; }

        public MasterPage()
        {
            Title = "Menu";
            ListView = new ListView
            {
                ItemsSource = new List<MasterPageItem>
                {
                    new MasterPageItem { Title = "Home", TargetType = typeof(MainSnapPage) },
                    new MasterPageItem { Title = "History", TargetType = typeof(HistoryPage) },
                    new MasterPageItem { Title = "Auto Parking", TargetType = typeof(AutoParking) },
                    new MasterPageItem { Title = "Setting", TargetType = typeof(SettingPage) }
                },
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    // Binds by the name "Title", so renaming MasterPageItem.Title leaves the cells
                    // blank without any compile error.
                    cell.SetBinding(TextCell.TextProperty, "Title");
                    return cell;
                })
            };
            Content = ListView;
        }
    }
}
