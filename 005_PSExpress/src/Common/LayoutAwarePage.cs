using System;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace PSExpress.Common
{
    /// <summary>
    /// A page that hands its navigation parameter to LoadState when shown, lets SaveState keep
    /// its state when left, and goes back from its back button.
    /// </summary>
    public class LayoutAwarePage : Page
    {
        private Dictionary<String, Object> pageState;

        protected virtual void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {
        }

        protected virtual void SaveState(Dictionary<String, Object> pageState)
        {
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.LoadState(e.Parameter, e.NavigationMode == NavigationMode.Back ? this.pageState : null);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            this.pageState = new Dictionary<String, Object>();
            this.SaveState(this.pageState);
        }

        protected virtual void GoBack(object sender, RoutedEventArgs e)
        {
            if (this.Frame != null && this.Frame.CanGoBack)
            {
                this.Frame.GoBack();
            }
        }
    }
}
