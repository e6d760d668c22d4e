/*
 * Builds the row template for a per-user usage table. Each row is a five-column grid whose labels
 * show name, email, device, transfer status and transfer date from the row's
 * ProjectUserUsageModel. Cell styles come from this page's Resources.
 */
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Graphics.Platform;
using GalmeFen.Enumerations;
using GalmeFen.Interfaces;
using GalmeFen.Models;
using ZenvoLix.Interfaces;
using LorraLix;
using System.Text.Json;
using Microsoft.UI.Windowing;
using Microsoft.UI;
using System.Web;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {

        /// <summary>
        /// The factory lambda runs each time the template creates a view, so every row gets its own
        /// Grid and labels. The style keys must be found through this page's Resources indexer,
        /// which throws when a key is missing.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            // DataTemplate rendering is delayed until it is added to a live Element tree
            return new DataTemplate(() =>
            {
                // Four fixed 150-unit columns leave the remaining width to the email column: in a
                // 1000-unit-wide row, email gets 1000 − 600 = 400.
                var blueCellBorder = new Grid
                {
                    Style = (Style)Resources["ZPTableContentGrid"],
                    HeightRequest = 24,
                    ZIndex = 0,

                    // Columns for five items
                    ColumnDefinitions = {
                        new ColumnDefinition(150),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(150),
                        new ColumnDefinition(150),
                        new ColumnDefinition(150)
                    },
                    Children=
                    {
                        new Label
                        {
                            // Each Bind uses a getter lambda on ProjectUserUsageModel, so the
                            // row's BindingContext must be that model for the text to appear.
                            // Name, email and device truncate at the tail when too long; activity
                            // and date have no LineBreakMode set. Only the name column has 15-unit
                            // horizontal padding.
                            StyleId="UserUsageSummary_Name",
                            Style=(Style)Resources["ZPTableContentItem"],
                            Padding=new Thickness(15,0),
                            LineBreakMode=LineBreakMode.TailTruncation,
                        }.Bind(Label.TextProperty,getter:(ProjectUserUsageModel model) => model.Name,setter:(ProjectUserUsageModel model, string value) => model.Name = value).Column(0),
                        new Label
                        {
                            StyleId="UserUsageSummary_Email",
                            Style=(Style)Resources["ZPTableContentItem"],
                            LineBreakMode=LineBreakMode.TailTruncation,
                        }.Bind(Label.TextProperty,getter:(ProjectUserUsageModel model) => model.Email,setter:(ProjectUserUsageModel model, string value) => model.Email = value).Column(1),
                        new Label
                        {
                            StyleId="UserUsageSummary_Device",
                            Style=(Style)Resources["ZPTableContentItem"],
                            LineBreakMode=LineBreakMode.TailTruncation,
                        }.Bind(Label.TextProperty,getter:(ProjectUserUsageModel model) => model.DeviceName,setter:(ProjectUserUsageModel model, string value) => model.DeviceName = value).Column(2),
                        new Label
                        {
                            StyleId="UserUsageSummary_Activity",
                            Style=(Style)Resources["ZPTableContentItem"],
                        }.Bind(Label.TextProperty,getter:(ProjectUserUsageModel model) => model.TransferStatus,setter:(ProjectUserUsageModel model, string value) => model.TransferStatus = value).Column(3),
                        new Label
                        {
                            StyleId="UserUsageSummary_Date",
                            Style=(Style)Resources["ZPTableContentItem"],
                        }.Bind(Label.TextProperty,getter:(ProjectUserUsageModel model) => model.TransferDate,setter:(ProjectUserUsageModel model, string value) => model.TransferDate = value).Column(4)
                    }
                };

                // The grid is the root view handed back for each item.
                return blueCellBorder;
            });
        }
    }
}
