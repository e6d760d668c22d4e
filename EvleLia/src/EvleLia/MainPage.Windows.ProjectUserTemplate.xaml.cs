/*
 * Builds the row template for a list of project users, where each row is a fixed-height
 * five-column grid whose labels bind to a ProjectUserModel's name, email, device name, share-type
 * description and share date. Styles are looked up by key, in the page's resources first and then
 * the application's. A missing key throws. Each row's grid carries its own name scope in which its
 * labels are registered.
 */
using Colors = Microsoft.Maui.Graphics.Colors;
using System;
using static System.Console;
using SolraVik;
using System.Net.WebSockets;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using NLog.Filters;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Web;
using GalmeFen.Models;
using EvleLia.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Layouts;
using Geometry = Microsoft.Maui.Controls.Shapes.Geometry;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        private DataTemplate CreateProjectUserSummaryTemplate()
        {
            // The factory runs once per created row, so every row gets its own grid, name scope
            // and labels.
            return new DataTemplate(() =>
            {
                // Widths: name 150, email takes the rest (star), device 150, access 75, share date
                // 150, so 525 units are fixed.
                var summaryGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(new GridLength(150)),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(new GridLength(150)),
                        new ColumnDefinition(new GridLength(75)),
                        new ColumnDefinition(new GridLength(150))
                    },
                    Style = (Style)FindStaticResource("ZPTableContentGrid"),
                    HeightRequest = 24,
                    ZIndex = 0
                };

                // The fresh scope per row keeps the five label names unique within one grid, so
                // the same names recur across rows without clashing.
                var nameScope = new Microsoft.Maui.Controls.Internals.NameScope();
                Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(summaryGrid, nameScope);

                // Creates a styled label, registers it in the row's scope, binds its Text to the
                // given property of the row's binding context and places it in the given column.
                Label CreateSummaryLabel(string name, string path, int column)
                {
                    var label = new Label
                    {
                        StyleId = name,
                        Style = (Style)FindStaticResource("ZPTableContentItem")
                    };
                    ((Microsoft.Maui.Controls.Internals.INameScope)nameScope).RegisterName(name, label);
                    label.SetBinding(Label.TextProperty, path);
                    Grid.SetColumn(label, column);
                    return label;
                }

                var nameLabel = CreateSummaryLabel("UserSummary_Name", nameof(ProjectUserModel.Name), 0);
                // Only the name column gets 15 units of horizontal padding.
                nameLabel.Padding = new Thickness(15, 0);
                nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
                summaryGrid.Children.Add(nameLabel);

                var emailLabel = CreateSummaryLabel("UserSummary_Email", nameof(ProjectUserModel.Email), 1);
                emailLabel.LineBreakMode = LineBreakMode.TailTruncation;
                summaryGrid.Children.Add(emailLabel);

                var deviceLabel = CreateSummaryLabel("UserSummary_Device", nameof(ProjectUserModel.DeviceName), 2);
                deviceLabel.LineBreakMode = LineBreakMode.TailTruncation;
                summaryGrid.Children.Add(deviceLabel);

                // The access and share-date labels set no truncation mode.
                var accessLabel = CreateSummaryLabel("UserSummary_Access", nameof(ProjectUserModel.ShareTypeDescription), 3);
                summaryGrid.Children.Add(accessLabel);

                var shareDateLabel = CreateSummaryLabel("UserSummary_ShareDate", nameof(ProjectUserModel.ShareDate), 4);
                summaryGrid.Children.Add(shareDateLabel);

                return summaryGrid;
            });
        }

        /// <summary>
        /// Page resources take precedence over application resources. A key found in neither throws
        /// KeyNotFoundException instead of leaving the element unstyled.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
