/*
 * Builds the row template for a list of project user usage items: each item becomes a grid of five
 * equal columns, with labels bound to name, email, device, transfer status and transfer date.
 */
using Microsoft.Maui.Controls;
using GalmeFen.Models;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        private static DataTemplate CreateUserUsageTemplate()
        {
            // The factory runs whenever the list needs a new item view, so each view gets its own
            // Grid and labels.
            return new DataTemplate(() =>
            {
                // Star columns share the width evenly, one fifth each, so the column indexes 0 to
                // 4 used below must stay within these five.
                var row = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star)
                    }
                };

                var nameLabel = new Label();
                // Typed lambda bindings read from the item's BindingContext, which is expected to
                // be a ProjectUserUsageModel; the second argument of row.Add is the column index.
                nameLabel.SetBinding(Label.TextProperty, static (ProjectUserUsageModel user) => user.Name);
                row.Add(nameLabel, 0);

                var emailLabel = new Label();
                emailLabel.SetBinding(Label.TextProperty, static (ProjectUserUsageModel user) => user.Email);
                row.Add(emailLabel, 1);

                var deviceLabel = new Label();
                deviceLabel.SetBinding(Label.TextProperty, static (ProjectUserUsageModel user) => user.DeviceName);
                row.Add(deviceLabel, 2);

                var statusLabel = new Label();
                statusLabel.SetBinding(Label.TextProperty, static (ProjectUserUsageModel user) => user.TransferStatus);
                row.Add(statusLabel, 3);

                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, static (ProjectUserUsageModel user) => user.TransferDate);
                row.Add(dateLabel, 4);

                return row;
            });
        }
    }
}
