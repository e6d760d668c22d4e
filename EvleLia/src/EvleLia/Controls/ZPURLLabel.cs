/*
 * Label that opens its bindable URL in the system's preferred browser when tapped, adding an https
 * scheme first if the text lacks one.
 */
using System;

namespace EvleLia.Controls
{
    public class ZPURLLabel : Label
    {
        public static readonly BindableProperty URLProperty =
        BindableProperty.Create("URL", typeof(string), typeof(ZPURLLabel),
            default(string), BindingMode.OneWay);

        public string URL
        {
            get { return (string)GetValue(URLProperty); }
            set { SetValue(URLProperty, value); }
        }

        public ZPURLLabel()
        {
            // The tap handler is attached once, in the constructor, and reads URL only when
            // tapped, so later binding changes are picked up.
            this.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => {
                    
                    string fullURL = this.URL;
                    if(!fullURL.StartsWith("https://")) fullURL = "https://" + fullURL;
                    
                    await Browser.Default.OpenAsync(fullURL, BrowserLaunchMode.SystemPreferred);

                }),
            });
        }
    }
}
