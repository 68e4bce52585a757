// Stand-in for the Paddle billing SDK. No purchase can be made through it: the product refreshes,
// and the checkout ends in TransactionErrorEvent, so the program always stays unpaid.
using System;
using PaddleSDK.Checkout;
using PaddleSDK.Licensing;
using PaddleSDK.Product;

namespace PaddleSDK
{
    public class Paddle
    {
        public static Paddle Instance { get; private set; }

        public event EventHandler<TransactionCompleteEventArgs> TransactionCompleteEvent;
        public event EventHandler<TransactionErrorEventArgs> TransactionErrorEvent;
        public event EventHandler<TransactionBeginEventArgs> TransactionBeginEvent;
        public event LicensingCompleteEventHandler LicensingCompleteEvent;
        public event LicensingErrorEventHandler LicensingErrorEvent;
        public event EventHandler<LicensingStartingEventArgs> LicensingStarting;
        public event EventHandler<PageSubmittedEventArgs> PageSubmitted;
        public event EventHandler<LicensingRecoveryCompleteEventArgs> RecoveryCompleteEvent;
        public event EventHandler<LicensingRecoveryErrorEventArgs> RecoveryErrorEvent;

        private Type LicenseWindowType;

        public static void Configure(string apiKey, string vendorId, string productId, PaddleProductConfig config)
        {
            if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(vendorId) || string.IsNullOrEmpty(productId) || config == null)
                throw new ArgumentException("Paddle needs an API key, a vendor id, a product id and a product config.");
            Instance = new Paddle();
        }

        public void OverrideLicenseWindow<T>() where T : ILicenseWindow
        {
            LicenseWindowType = typeof(T);
        }

        /// <summary>The checkout cannot take a payment here: it begins and ends in a transaction error.</summary>
        public void ShowCheckoutWindowForProduct(PaddleProduct product, CheckoutOptions options, bool showInline, bool openInBrowser, bool isDialog)
        {
            // Unlike the real Paddle SDK, which opens a checkout window for the product, this stub
            // opens no window and ignores the options and the inline, browser and dialog flags; it
            // raises both events synchronously, so their handlers run before this call returns.
            TransactionBeginEvent?.Invoke(this, new TransactionBeginEventArgs());
            TransactionErrorEvent?.Invoke(this, new TransactionErrorEventArgs { Error = "Checkout for " + product?.ProductId + " is not available." });
        }
    }

    public interface ILicenseWindow
    {
        PaddleProduct Product { get; set; }
        event LicensingCompleteEventHandler LicensingCompleteEvent;
        event LicensingErrorEventHandler LicensingErrorEvent;
        void Show();
        void ShowDialog();
    }
}

namespace PaddleSDK.Checkout
{
    public class CheckoutOptions { }
    public class TransactionBeginEventArgs : EventArgs { }
    public class TransactionCompleteEventArgs : EventArgs { public string LicenseCode { get; set; } }
    public class TransactionErrorEventArgs : EventArgs { public string Error { get; set; } }
    public class PageSubmittedEventArgs : EventArgs { public string PageName { get; set; } }
}

namespace PaddleSDK.Licensing
{
    public delegate void LicensingCompleteEventHandler(object sender, LicensingCompleteEventArgs e);
    public delegate void LicensingErrorEventHandler(object sender, LicensingErrorEventArgs e);
    public class LicensingCompleteEventArgs : EventArgs { }
    public class LicensingErrorEventArgs : EventArgs { }
    public class LicensingStartingEventArgs : EventArgs { }
    public class LicensingRecoveryCompleteEventArgs : EventArgs { }
    public class LicensingRecoveryErrorEventArgs : EventArgs { public string Message { get; set; } }
}

namespace PaddleSDK.Product
{
    public class PaddleProductConfig
    {
        public string ProductName { get; set; }
        public string VendorName { get; set; }
    }

    public class PaddleProduct
    {
        public string ProductId { get; private set; }

        public static PaddleProduct CreateProduct(string productId)
        {
            return new PaddleProduct { ProductId = productId };
        }

        /// <summary>Succeeds once Paddle has been configured.</summary>
        public void Refresh(Action<bool> callback)
        {
            // The real SDK fetches the product's data from Paddle before calling back; this stub
            // contacts nothing and calls back synchronously, reporting only whether Configure has
            // run.
            callback(Paddle.Instance != null);
        }
    }
}
