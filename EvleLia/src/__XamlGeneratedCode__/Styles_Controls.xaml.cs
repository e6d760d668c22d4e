/*
 * Fills this resource dictionary with named button, entry and editor styles; each state style is
 * based on a base style added just before it, and colors resolve through Lookup, so base styles
 * and color keys must exist before any style using them is added.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace __XamlGeneratedCode__
{
    public partial class __Type0E3B9BD473EEBA14 : ResourceDictionary
    {
        private void InitializeComponent()
        {
            var contentLayoutConverter = new Button.ButtonContentTypeConverter();

            // Action buttons
            AddStyle("ZPActionButtonBase", typeof(Button), null,
                Set(Button.TextColorProperty, Lookup("ZPMenuTextNotSelected")),
                Set(Button.FontFamilyProperty, "Nunito"),
                Set(VisualElement.HeightRequestProperty, 41d),
                Set(Button.FontSizeProperty, 15d),
                Set(Button.CornerRadiusProperty, 5),
                Set(View.HorizontalOptionsProperty, LayoutOptions.End));

            AddStyle("ZPActionButtonUnselected", typeof(Button), "ZPActionButtonBase",
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonDefault")));

            AddStyle("ZPActionButtonHover", typeof(Button), "ZPActionButtonBase",
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonHover")));

            AddStyle("ZPActionButtonPressed", typeof(Button), "ZPActionButtonBase",
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonPress")));

            // Orange action buttons
            AddStyle("ZPActionButtonOrangeBase", typeof(Button), null,
                Set(Button.TextColorProperty, Lookup("ZPMenuTextNotSelected")),
                Set(Button.FontFamilyProperty, "Nunito"),
                Set(Button.FontSizeProperty, 15d),
                Set(VisualElement.WidthRequestProperty, 183d),
                Set(VisualElement.HeightRequestProperty, 41d),
                Set(Button.CornerRadiusProperty, 5),
                Set(View.MarginProperty, new Thickness(0d, 10d, 0d, 0d)),
                Set(View.VerticalOptionsProperty, LayoutOptions.Start),
                Set(View.HorizontalOptionsProperty, LayoutOptions.End));

            AddStyle("ZPActionButtonOrangeUnselected", typeof(Button), "ZPActionButtonOrangeBase",
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonClick")),
                Set(Button.TextColorProperty, Lookup("ZPMenuTextSelected")));

            AddStyle("ZPActionButtonOrangeHover", typeof(Button), "ZPActionButtonOrangeBase",
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonDefault")));

            AddStyle("ZPActionButtonOrangePressed", typeof(Button), "ZPActionButtonOrangeBase",
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonHover")));

            AddStyle("ZPActionButtonOrangeDisabled", typeof(Button), "ZPActionButtonOrangeBase",
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonDisabledBackground")),
                Set(Button.TextColorProperty, Lookup("ZPButtonDisabledText")));

            // Rounded navigation buttons
            AddStyle("ZPNavigationButtonRoundedBase", typeof(Button), null,
                Set(Button.TextColorProperty, Lookup("ZPMenuTextNotSelected")),
                Set(Button.BorderWidthProperty, 2d),
                Set(Button.CornerRadiusProperty, 15),
                Set(Button.BorderColorProperty, Lookup("ZPButtonBorder")),
                Set(Button.FontFamilyProperty, "Nunito"),
                Set(Button.PaddingProperty, new Thickness(6d, 0d, 7d, 0d)),
                Set(View.MarginProperty, new Thickness(6d, 0d, 26d, 0d)),
                Set(Button.LineBreakModeProperty, LineBreakMode.WordWrap),
                Set(Button.FontSizeProperty, 15d),
                Set(VisualElement.WidthRequestProperty, 147d),
                Set(VisualElement.HeightRequestProperty, 32d),
                Set(View.HorizontalOptionsProperty, LayoutOptions.End));

            AddStyle("ZPNavigationButtonRoundedUnselected", typeof(Button), "ZPNavigationButtonRoundedBase",
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonDefault")));

            AddStyle("ZPNavigationButtonRoundedHover", typeof(Button), "ZPNavigationButtonRoundedBase",
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonHover")));

            AddStyle("ZPNavigationButtonRoundedPressed", typeof(Button), "ZPNavigationButtonRoundedBase",
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonPress")));

            // View buttons
            AddStyle("ZPViewButtonBase", typeof(Button), null,
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonBackground")),
                Set(Button.BorderWidthProperty, 1d),
                Set(Button.CornerRadiusProperty, 5),
                Set(Button.FontFamilyProperty, "Nunito"),
                Set(Button.PaddingProperty, new Thickness(0d, 0d, 9d, 0d)),
                Set(Button.LineBreakModeProperty, LineBreakMode.WordWrap),
                Set(Button.FontSizeProperty, 15d),
                Set(VisualElement.WidthRequestProperty, 75d),
                Set(VisualElement.HeightRequestProperty, 40d),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Start),
                Set(Button.PaddingProperty, new Thickness(1d)),
                Set(Button.ContentLayoutProperty, contentLayoutConverter.ConvertFromInvariantString("Right,5")));

            AddStyle("ZPViewButtonUnselected", typeof(Button), "ZPViewButtonBase",
                Set(Button.TextColorProperty, Lookup("ZPButtonDefault")),
                Set(Button.BorderColorProperty, Lookup("ZPButtonDefault")),
                Set(Button.ImageSourceProperty, ImageSource.FromFile("view_unselected.png")));

            AddStyle("ZPViewButtonHover", typeof(Button), "ZPViewButtonBase",
                Set(Button.TextColorProperty, Lookup("ZPButtonHover")),
                Set(Button.BorderColorProperty, Lookup("ZPButtonHover")),
                Set(Button.ImageSourceProperty, ImageSource.FromFile("view_hover.png")));

            AddStyle("ZPViewButtonPressed", typeof(Button), "ZPViewButtonBase",
                Set(Button.TextColorProperty, Lookup("ZPButtonPress")),
                Set(Button.BorderColorProperty, Lookup("ZPButtonPress")),
                Set(Button.ImageSourceProperty, ImageSource.FromFile("view_pressed.png")));

            // Back buttons
            AddStyle("ZPBackButtonBase", typeof(Button), null,
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPButtonBackground")),
                Set(Button.BorderWidthProperty, 2d),
                Set(Button.CornerRadiusProperty, 5),
                Set(Button.FontFamilyProperty, "Nunito"),
                Set(Button.FontSizeProperty, 15d),
                Set(VisualElement.WidthRequestProperty, 103d),
                Set(VisualElement.HeightRequestProperty, 39d),
                Set(Button.ContentLayoutProperty, contentLayoutConverter.ConvertFromInvariantString("Right")));

            AddStyle("ZPBackButtonUnselected", typeof(Button), "ZPBackButtonBase",
                Set(Button.TextColorProperty, Lookup("ZPButtonDefault")),
                Set(Button.BorderColorProperty, Lookup("ZPButtonDefault")),
                Set(Button.ImageSourceProperty, ImageSource.FromFile("backbutton_unselected.png")));

            AddStyle("ZPBackButtonHover", typeof(Button), "ZPBackButtonBase",
                Set(Button.TextColorProperty, Lookup("ZPButtonHover")),
                Set(Button.BorderColorProperty, Lookup("ZPButtonHover")),
                Set(Button.ImageSourceProperty, ImageSource.FromFile("backbutton_hover.png")));

            AddStyle("ZPBackButtonPressed", typeof(Button), "ZPBackButtonBase",
                Set(Button.TextColorProperty, Lookup("ZPButtonPress")),
                Set(Button.BorderColorProperty, Lookup("ZPButtonPress")),
                Set(Button.ImageSourceProperty, ImageSource.FromFile("backbutton_pressed.png")));

            // Checkboxes
            AddStyle("ZPCheckboxBase", typeof(Button), null,
                Set(Button.TextColorProperty, Colors.White),
                Set(Button.BorderWidthProperty, 0d),
                Set(Button.CornerRadiusProperty, 0),
                Set(Button.FontFamilyProperty, "Nunito"),
                Set(Button.PaddingProperty, new Thickness(6d, 0d, 7d, 0d)),
                Set(VisualElement.WidthRequestProperty, 52d),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Start),
                Set(VisualElement.HeightRequestProperty, 32d),
                Set(VisualElement.BackgroundColorProperty, Colors.Transparent));

            AddStyle("ZPCheckboxUnselected", typeof(Button), "ZPCheckboxBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("checkbox_unselected.png")));

            AddStyle("ZPCheckboxHover", typeof(Button), "ZPCheckboxBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("checkbox_hover.png")));

            AddStyle("ZPCheckboxPressed", typeof(Button), "ZPCheckboxBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("checkbox_pressed.png")));

            AddStyle("ZPCheckboxSelected", typeof(Button), "ZPCheckboxBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("checkbox_selected.png")));

            // Checkboxes with text
            AddStyle("ZPCheckboxWithTextBase", typeof(Button), null,
                Set(Button.TextColorProperty, Lookup("ZPButtonDefault")),
                Set(Button.BorderColorProperty, Lookup("ZPButtonDefault")),
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPInputBackground")),
                Set(Button.BorderWidthProperty, 2d),
                Set(Button.CornerRadiusProperty, 4),
                Set(Button.FontFamilyProperty, "Nunito"),
                Set(Button.LineBreakModeProperty, LineBreakMode.WordWrap),
                Set(Button.FontSizeProperty, 15d),
                Set(Button.PaddingProperty, new Thickness(7d)),
                Set(VisualElement.WidthRequestProperty, 213d),
                Set(VisualElement.HeightRequestProperty, 39d),
                Set(View.HorizontalOptionsProperty, LayoutOptions.End));

            AddStyle("ZPCheckboxWithTextUnselected", typeof(Button), "ZPCheckboxWithTextBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("checkboxwithtext_unselected.png")));

            AddStyle("ZPCheckboxWithTextHover", typeof(Button), "ZPCheckboxWithTextBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("checkboxwithtext_hover.png")));

            AddStyle("ZPCheckboxWithTextPressed", typeof(Button), "ZPCheckboxWithTextBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("checkboxwithtext_pressed.png")));

            AddStyle("ZPCheckboxWithTextSelected", typeof(Button), "ZPCheckboxWithTextBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("checkboxwithtext_selected.png")));

            // Entries
            AddStyle("ZPEntryBase", typeof(Entry), null,
                Set(Entry.FontFamilyProperty, "Nunito"),
                Set(Entry.FontSizeProperty, 15d),
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPInputBackground")),
                Set(Entry.TextColorProperty, Lookup("ZPMainForeground")),
                Set(Entry.PlaceholderColorProperty, Lookup("ZPPlaceHolder")),
                Set(Entry.IsTextPredictionEnabledProperty, false),
                Set(InputView.IsSpellCheckEnabledProperty, false));

            AddStyle("ZPEntryNoText", typeof(Entry), "ZPEntryBase",
                Set(Entry.FontAttributesProperty, FontAttributes.Italic));

            AddStyle("ZPEntryWithText", typeof(Entry), "ZPEntryBase",
                Set(Entry.FontAttributesProperty, FontAttributes.None));

            // Editors
            AddStyle("ZPEditorBase", typeof(Editor), null,
                Set(Editor.FontFamilyProperty, "Nunito"),
                Set(Editor.FontSizeProperty, 15d),
                Set(Editor.VerticalTextAlignmentProperty, TextAlignment.Start),
                Set(View.MarginProperty, new Thickness(0d, 10d)),
                Set(VisualElement.BackgroundColorProperty, Lookup("ZPInputBackground")),
                Set(Editor.TextColorProperty, Lookup("ZPMainForeground")),
                Set(Editor.PlaceholderColorProperty, Lookup("ZPPlaceHolder")),
                Set(VisualElement.HeightRequestProperty, 129d),
                Set(Editor.IsTextPredictionEnabledProperty, false));

            AddStyle("ZPEditorNoText", typeof(Editor), "ZPEditorBase",
                Set(Editor.FontAttributesProperty, FontAttributes.Italic));

            AddStyle("ZPEditorWithText", typeof(Editor), "ZPEditorBase",
                Set(Editor.FontAttributesProperty, FontAttributes.None));

            // Delete buttons
            AddStyle("ZPDeleteButtonBase", typeof(Button), null,
                Set(Button.TextColorProperty, Colors.White),
                Set(Button.BorderWidthProperty, 0d),
                Set(Button.CornerRadiusProperty, 0),
                Set(Button.FontFamilyProperty, "Nunito"),
                Set(Button.PaddingProperty, new Thickness(6d, 0d, 7d, 0d)),
                Set(VisualElement.WidthRequestProperty, 52d),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Start),
                Set(VisualElement.HeightRequestProperty, 32d),
                Set(VisualElement.BackgroundColorProperty, Colors.Transparent));

            AddStyle("ZPDeleteButtonUnselected", typeof(Button), "ZPDeleteButtonBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("delete_unselected.png")));

            AddStyle("ZPDeleteButtonHover", typeof(Button), "ZPDeleteButtonBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("delete_hover.png")));

            AddStyle("ZPDeleteButtonPressed", typeof(Button), "ZPDeleteButtonBase",
                Set(Button.ImageSourceProperty, ImageSource.FromFile("delete_pressed.png")));
        }

        private static Setter Set(BindableProperty property, object value)
        {
            return new Setter { Property = property, Value = value };
        }

        /// <summary>
        /// Checks this dictionary first, then application resources, and throws
        /// KeyNotFoundException if neither has the key.
        /// </summary>
        private object Lookup(string key)
        {
            if (TryGetValue(key, out var value))
                return value;
            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        private void AddStyle(string key, Type targetType, string basedOnKey, params Setter[] setters)
        {
            var style = new Style(targetType);
            if (basedOnKey != null)
                style.BasedOn = (Style)Lookup(basedOnKey);
            foreach (var setter in setters)
                style.Setters.Add(setter);
            Add(key, style);
        }
    }
}
