/*
 * Fills in the About page: once loaded it shows the running assembly's major and minor version. It
 * then wires the first button according to the trial flag that App holds: trial copies open the
 * Marketplace details page and licensed copies open the review page under a relabelled caption. A
 * second button runs a Marketplace search for a fixed publisher name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;


namespace PictureCutter
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();

            this.Loaded += (object s, RoutedEventArgs args) =>
                {
                    System.Reflection.AssemblyName asn = new System.Reflection.AssemblyName(System.Reflection.Assembly.GetExecutingAssembly().FullName);
                    tbVersion.Text = string.Format("版本: {0}.{1}    ", asn.Version.Major, asn.Version.Minor);
                };

            // The trial flag is read once, when the page is built, so this wiring stays fixed for
            // the page's lifetime.
            if ((App.Current as App).IsTrial)
            {
                btnBuy.Click += (object s, RoutedEventArgs args) =>
                    {
                        // Any exception from showing the task is caught and ignored, so a failed
                        // launch leaves the page unchanged.
                        try
                        {
                            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                            marketplaceDetailTask.Show();
                        }
                        catch
                        { }
                    };
            }
            else
            {
                // Licensed copies have nothing to buy, so the same button is given a
                // rating-and-review caption.
                btnBuy.Content = "软件评分和评论        ";
                btnBuy.Click += (object s, RoutedEventArgs args) =>
                {
                    try
                    {
                        MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
                        marketplaceReviewTask.Show();
                    }
                    catch
                    { }
                };
            }

            btnTaldador.Click += (object s, RoutedEventArgs args) =>
                {
                    try
                    {
                        MarketplaceSearchTask marketplaceSearchTask = new MarketplaceSearchTask();
                        marketplaceSearchTask.SearchTerms = "Taldador Inc.";
                        marketplaceSearchTask.Show();
                    }
                    catch { }
                };
        }
    }
}
