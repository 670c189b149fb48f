/*
 * Root page with a master menu and a detail navigation stack rooted at MainSnapPage. Choosing a
 * menu item pushes a new page of that item's TargetType, or pops back to the root for
 * MainSnapPage, then clears the selection and closes the menu.
 */
using System;

using Xamarin.Forms;
using XLabs.Platform.Services.Media;

namespace CarSnap
{
    public class MainPageCS : MasterDetailPage
    {
        MasterPage masterPage;
        public MainPageCS()
        {
            masterPage = new MasterPage();
            Master = masterPage;

            Detail = new NavigationPage(new MainSnapPage());
            Detail.BackgroundColor = Color.White;
            masterPage.ListView.ItemSelected += OnItemSelected;

            if (Device.OS == TargetPlatform.Windows)
            {
                Master.Icon = "swap.png";
            }
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;            
            if (item != null)
            {                
                if (item.TargetType != typeof(MainSnapPage))
                {
                    // Creates a new page on each selection; TargetType must derive from Page and
                    // have a public parameterless constructor.
                    Detail.Navigation.PushAsync((Page)Activator.CreateInstance(item.TargetType), true);
                }
                else
                {
                    Detail.Navigation.PopToRootAsync();
                }
                // Resetting raises ItemSelected again with null, which the null check skips, so
                // the same entry can be picked again.
                masterPage.ListView.SelectedItem = null;
                IsPresented = false;
            }
        }
    }
}
