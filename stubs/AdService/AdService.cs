// Stand-in for the ad service. The service itself is not rebuilt: this hands out the one
// placeholder ad it ships (a blank image beside this assembly), whose action is the purchase page.
using System;
using System.IO;

namespace Ads
{
    public class Ad
    {
        public string ImageURL { get; set; }
        /// <summary>NaN lets the window size the image.</summary>
        public double ImageHeight { get; set; }
        public double ImageWidth { get; set; }
        public string ActionURL { get; set; }
        public string Title { get; set; }
    }

    public class AdService
    {
        private readonly string PurchaseURL;

        public AdService(string purchaseURL)
        {
            PurchaseURL = purchaseURL;
        }

        public Ad GetAd()
        {
            string image = Path.Combine(Path.GetDirectoryName(typeof(AdService).Assembly.Location), "AdPlaceholder.png");
            return new Ad { ImageURL = new Uri(image).AbsoluteUri, ImageHeight = double.NaN, ImageWidth = double.NaN, ActionURL = PurchaseURL, Title = "Upgrade" };
        }
    }
}
