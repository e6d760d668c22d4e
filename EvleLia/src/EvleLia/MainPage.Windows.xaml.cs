/*
 * Windows code-behind for MainPage that gives buttons, tabs, radio boxes and text inputs their
 * visual states by swapping in styles looked up by key in the page's Resources. Pointer Entered,
 * Exited and Pressed handlers apply hover, rest and pressed styles, and skip disabled controls
 * and, for radio-style controls, checked ones. Tab and radio clicks walk the page's visual tree to
 * clear the earlier selection before marking the clicked control. Upload/download arrows write
 * their style onto a matching UploadDownloadModel instead of the button, and
 * _pressedUploadDownloadObject links their Pressed and Entered handlers. Event handlers catch and
 * log exceptions, while the Process and Update helpers rethrow so the calling handler logs them.
 */
using System;
using System.Linq;
using EvleLia.Controls;
using EvleLia.Models;
using LorraLix.Logging;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// The upload/download ZPProjectButton most recently pressed; OnUploadDownloadButtonPressed
        /// sets it, and OnUploadDownloadButtonEntered compares against it to choose the pressed or
        /// the hover style.
        /// </summary>
        private Button _pressedUploadDownloadObject;
        /// <summary>
        /// Optional logger; when it is null, the handlers' error paths log nothing and simply
        /// return.
        /// </summary>
        private readonly ILogger? _logger;

        /// <summary>
        /// Hover handler for back buttons; OnBackButtonExited and OnBackButtonPressed complete the
        /// set, each replacing the whole Style with one resource, so the last event to fire decides
        /// the look.
        /// </summary>
        private void OnBackButtonEntered(object sender, PointerEventArgs e)
        {
            try
            {
                Button? hoverButton = sender as Button;
                // Any sender that is not a Button turns into null through the 'as' cast and is
                // ignored.
                if (hoverButton == null)
                    return;

                // Disabled buttons return early, so hovering never overrides whatever style a
                // disabled button carries.
                if (!hoverButton.IsEnabled)
                    return;

                // If the key is missing or holds something other than a Style, the button keeps
                // its current style and no error is raised.
                if (Resources.TryGetValue("ZPBackButtonHover", out var style))
                {
                    if (style is Style styleObject)
                        hoverButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                // Logging sits in its own try with an empty catch, so a failing logger cannot
                // throw out of a UI event handler; only the message is logged, not the stack
                // trace.
                try { _logger?.Log($"Error OnBackButtonEntered. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Restores the rest style, which undoes both the hover and the pressed style once the
        /// pointer leaves.
        /// </summary>
        private void OnBackButtonExited(object sender, PointerEventArgs e)
        {
            try
            {
                Button? exitedButton = sender as Button;
                if (exitedButton == null)
                    return;

                //Is the button enabled.
                if (!exitedButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPBackButtonUnselected", out var style))
                {
                    if (style is Style styleObject)
                        exitedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnBackButtonExited. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Uses plain EventArgs, unlike the pointer handlers; the pressed style stays until the
        /// pointer exits or enters again.
        /// </summary>
        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            try
            {
                Button? pressedButton = sender as Button;
                if (pressedButton == null)
                    return;

                if (!pressedButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPBackButtonPressed", out var style))
                {
                    if (style is Style styleObject)
                        pressedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnBackButtonPressed. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Delete buttons follow the back-button pattern with the ZPDeleteButton style keys.
        /// </summary>
        private void OnDeleteButtonEntered(object sender, PointerEventArgs e)
        {
            try
            {
                Button? hoverButton = sender as Button;
                if (hoverButton == null)
                    return;

                if (!hoverButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPDeleteButtonHover", out var style))
                {
                    if (style is Style styleObject)
                        hoverButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnDeleteButtonEntered. {ex.Message}"); } catch { }
            }
        }
        private void OnDeleteButtonExited(object sender, PointerEventArgs e)
        {
            try
            {
                Button? exitedButton = sender as Button;
                if (exitedButton == null)
                    return;

                if (!exitedButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPDeleteButtonUnselected", out var style))
                {
                    if (style is Style styleObject)
                        exitedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnDeleteButtonExited. {ex.Message}"); } catch { }
            }
        }
        private void OnDeleteButtonPressed(object sender, EventArgs e)
        {
            try
            {
                Button? pressedButton = sender as Button;
                if (pressedButton == null)
                    return;

                if (!pressedButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPDeleteButtonPressed", out var style))
                {
                    if (style is Style styleObject)
                        pressedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnDeleteButtonPressed. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Rounded navigation buttons follow the same hover, rest and pressed pattern with their
        /// own keys.
        /// </summary>
        private void OnNavigationButtonRoundedEntered(object sender, PointerEventArgs e)
        {
            try
            {
                Button? hoverButton = sender as Button;
                if (hoverButton == null)
                    return;

                if (!hoverButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPNavigationButtonRoundedHover", out var style))
                {
                    if (style is Style styleObject)
                        hoverButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnNavigationButtonRoundedEntered. {ex.Message}"); } catch { }
            }
        }
        private void OnNavigationButtonRoundedExited(object sender, PointerEventArgs e)
        {
            try
            {
                Button? exitedButton = sender as Button;
                if (exitedButton == null)
                    return;

                //Is the button enabled.
                if (!exitedButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPNavigationButtonRoundedUnselected", out var style))
                {
                    if (style is Style styleObject)
                        exitedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnNavigationButtonRoundedExited. {ex.Message}"); } catch { }
            }
        }
        private void OnNavigationButtonRoundedPressed(object sender, EventArgs e)
        {
            try
            {
                Button? pressedButton = sender as Button;
                if (pressedButton == null)
                    return;

                if (!pressedButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPNavigationButtonRoundedPressed", out var style))
                {
                    if (style is Style styleObject)
                        pressedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnNavigationButtonRoundedPressed. {ex.Message}"); } catch { }
            }
        }

        /// <summary>
        /// Click entry point for tabs; only an enabled, not-yet-selected ZPTabButton reaches
        /// ProcessTabClicked.
        /// </summary>
        private void OnTabClicked(object sender, EventArgs e)
        {
            try
            {

                ZPTabButton? pressedButton = sender as ZPTabButton;
                if (pressedButton == null)
                    return;

                if (!pressedButton.IsEnabled)
                    return;

                // Clicking the already selected tab does nothing, so its content is not hidden and
                // shown again.
                if (pressedButton.Selected)
                    return;

                ProcessTabClicked(pressedButton);
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnTabClicked. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Clears every selected tab on the page, hiding its content, and then selects the clicked
        /// tab and shows its content.
        /// </summary>
        private void ProcessTabClicked(ZPTabButton clickedButton)
        {
            try {
                // The Where/Select pair filters and casts the descendants of Content to
                // ZPTabButton, and ToList takes a snapshot before any button is changed.
                foreach (var button in VisualTreeElementExtensions.GetVisualTreeDescendants((IVisualTreeElement)Content)
                                                                 .Where(e => e is ZPTabButton button)
                                                                 .Select(e => (ZPTabButton)e)
                                                                 .ToList()) {
                    // The clicked tab is not selected because OnTabClicked returned for selected
                    // tabs, so this loop never touches it; if several tabs are selected, all of
                    // them are cleared.
                    if (button.Selected) {
                        if (Resources.TryGetValue("ZPTabUnselected", out var style)) {
                            if (style is Style styleObject)
                                button.Style = styleObject;
                        }
                        button.Selected = false;
                        // Hides the element whose name is held in this tab's TabContentName.
                        SetTabContentVisibility(button.TabContentName, false);
                    }
                }
                // Runs after the clearing loop, so with tabs A (selected), B and C, clicking C
                // leaves A unselected with its content hidden, and C selected with its content
                // visible.
                if (Resources.TryGetValue("ZPTabSelected", out var style1)) {
                    if (style1 is Style styleObject1)
                        clickedButton.Style = styleObject1;
                }
                clickedButton.Selected = true;
                SetTabContentVisibility(clickedButton.TabContentName, true);
            }
            catch {
                // Rethrows so that OnTabClicked catches the exception and logs it.
                throw;
            }
        }
        /// <summary>
        /// Looks the name up through Content.FindByName; if nothing is found or the result is not a
        /// VisualElement, visibility stays unchanged.
        /// </summary>
        private void SetTabContentVisibility(string contentName, bool visible) {
            if (Content.FindByName(contentName) is VisualElement contentElement) {
                contentElement.IsVisible = visible;
            }
        }

        /// <summary>
        /// Hover handler for upload/download arrows; it writes the style to the matching model's
        /// UploadData or DownloadData.ButtonStyle, not to the button's Style.
        /// </summary>
        private void OnUploadDownloadButtonEntered(object sender, PointerEventArgs e)
        {
            try
            {
                ZPProjectButton? hoverButton = sender as ZPProjectButton;
                if (hoverButton == null)
                    return;

                if (!hoverButton.IsEnabled)
                    return;

                // Takes the first UploadDownloadAvailable entry whose ProjectUserToken equals the
                // button's; the '!' only quiets the nullable warning, and the null check below
                // still handles the no-match case.
                UploadDownloadModel item = UploadDownloadAvailable.FirstOrDefault(item => item.ProjectUserToken == hoverButton.ProjectUserToken)!;
                if (item == null)
                    return;

                // Entering the button that was pressed last shows the pressed style again instead
                // of the hover style.
                if (hoverButton == _pressedUploadDownloadObject) {
                    if (Resources.TryGetValue("ZPArrowButtonPressed", out var style))
                    {
                        if (style is Style styleObject)
                        {
                            // Only StyleId "UploadBtn" targets UploadData; every other StyleId,
                            // including null, goes to DownloadData.
                            if (hoverButton.StyleId == "UploadBtn")
                                item.UploadData.ButtonStyle = styleObject;
                            else
                                item.DownloadData.ButtonStyle = styleObject;
                        }
                    }
                }
                else {
                    if (Resources.TryGetValue("ZPArrowButtonHover", out var style))
                    {
                        if (style is Style styleObject)
                        {

                            if (hoverButton.StyleId == "UploadBtn")
                                item.UploadData.ButtonStyle = styleObject;
                            else
                                item.DownloadData.ButtonStyle = styleObject;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnUploadDownloadButtonEntered. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Always applies the rest style on exit, including for the button recorded as pressed,
        /// because _pressedUploadDownloadObject is not checked here.
        /// </summary>
        private void OnUploadDownloadButtonExited(object sender, PointerEventArgs e)
        {
            try
            {
                ZPProjectButton? exitedButton = sender as ZPProjectButton;
                if (exitedButton == null)
                    return;

                if (!exitedButton.IsEnabled)
                    return;

                UploadDownloadModel item = UploadDownloadAvailable.FirstOrDefault(item => item.ProjectUserToken == exitedButton.ProjectUserToken)!;
                if (item == null)
                    return;

                if (Resources.TryGetValue("ZPArrowButtonUnselected", out var style))
                {
                    if (style is Style styleObject)
                    {
                        if (exitedButton.StyleId == "UploadBtn")
                            item.UploadData.ButtonStyle = styleObject;
                        else
                            item.DownloadData.ButtonStyle = styleObject;
                    }
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnUploadDownloadButtonExited. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Records the pressed button and gives its model entry the pressed arrow style.
        /// </summary>
        private void OnUploadDownloadButtonPressed(object sender, EventArgs e)
        {
            try
            {
                ZPProjectButton? pressedButton = sender as ZPProjectButton;
                if (pressedButton == null)
                    return;

                if (!pressedButton.IsEnabled)
                    return;

                UploadDownloadModel item = UploadDownloadAvailable.FirstOrDefault(item => item.ProjectUserToken == pressedButton.ProjectUserToken)!;
                if (item == null)
                    return;

                // Recorded before the style lookup, so the button is remembered even when the
                // ZPArrowButtonPressed key is missing.
                _pressedUploadDownloadObject = pressedButton;

                if (Resources.TryGetValue("ZPArrowButtonPressed", out var style))
                {
                    if (style is Style styleObject)
                    {
                        if (pressedButton.StyleId == "UploadBtn")
                            item.UploadData.ButtonStyle = styleObject;
                        else
                            item.DownloadData.ButtonStyle = styleObject;
                    }
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnUploadDownloadButtonPressed. {ex.Message}"); } catch { }
            }
        }

        /// <summary>
        /// View buttons use the ZPViewButton style keys in the same three-handler pattern.
        /// </summary>
        private void OnViewButtonEntered(object sender, PointerEventArgs e)
        {
            try
            {
                Button? hoverButton = sender as Button;
                if (hoverButton == null)
                    return;

                if (!hoverButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPViewButtonHover", out var style))
                {
                    if (style is Style styleObject)
                        hoverButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnViewButtonEntered. {ex.Message}"); } catch { }
            }
        }
        private void OnViewButtonExited(object sender, PointerEventArgs e)
        {
            try
            {
                Button? exitedButton = sender as Button;
                if (exitedButton == null)
                    return;

                //Is the button enabled.
                if (!exitedButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPViewButtonUnselected", out var style))
                {
                    if (style is Style styleObject)
                        exitedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnViewButtonExited. {ex.Message}"); } catch { }
            }
        }
        private void OnViewButtonPressed(object sender, EventArgs e)
        {
            try
            {
                Button? pressedButton = sender as Button;
                if (pressedButton == null)
                    return;

                if (!pressedButton.IsEnabled)
                    return;

                if (Resources.TryGetValue("ZPViewButtonPressed", out var style))
                {
                    if (style is Style styleObject)
                        pressedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnViewButtonPressed. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// The arrow buttons of the project rows follow the same pattern with the arrow style keys.
        /// </summary>
        private void OnArrowButtonEntered(object sender, PointerEventArgs e) => SetArrowButtonStyle(sender, "ZPArrowButtonHover", nameof(OnArrowButtonEntered));
        /// <summary>
        /// All three arrow handlers go through SetArrowButtonStyle and differ only in the style key
        /// and the name used in the log.
        /// </summary>
        private void OnArrowButtonExited(object sender, PointerEventArgs e) => SetArrowButtonStyle(sender, "ZPArrowButtonUnselected", nameof(OnArrowButtonExited));
        private void OnArrowButtonPressed(object sender, EventArgs e) => SetArrowButtonStyle(sender, "ZPArrowButtonPressed", nameof(OnArrowButtonPressed));
        /// <summary>
        /// Shared body for the arrow handlers; handlerName is passed in so the logged error names
        /// the handler that failed.
        /// </summary>
        private void SetArrowButtonStyle(object sender, string styleKey, string handlerName)
        {
            try
            {
                // The pattern test rejects senders that are not Buttons, and short-circuiting
                // means IsEnabled is only read on an actual Button.
                if (sender is not Button arrowButton || !arrowButton.IsEnabled)
                    return;

                // The '&&' makes a missing key or a non-Style value a silent no-op.
                if (Resources.TryGetValue(styleKey, out var style) && style is Style styleObject)
                    arrowButton.Style = styleObject;
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error {handlerName}. {ex.Message}"); } catch { }
            }
        }

        /// <summary>
        /// Hover handler for ZPRadioButton checkboxes with text; unlike plain buttons, these also
        /// skip the restyle while Checked.
        /// </summary>
        private void OnCheckboxWithTextEntered(object sender, PointerEventArgs e)
        {
            try
            {
                ZPRadioButton? hoverButton = sender as ZPRadioButton;
                if (hoverButton == null)
                    return;

                if (!hoverButton.IsEnabled)
                    return;

                // A checked box keeps its selected style while the pointer is over it.
                if (hoverButton.Checked)
                    return;

                if (Resources.TryGetValue("ZPCheckboxWithTextHover", out var style))
                {
                    if (style is Style styleObject)
                        hoverButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnCheckboxWithTextEntered. {ex.Message}"); } catch { }
            }
        }
        private void OnCheckboxWithTextExited(object sender, PointerEventArgs e)
        {
            try
            {
                ZPRadioButton? exitedButton = sender as ZPRadioButton;
                if (exitedButton == null)
                    return;

                //Is the button enabled.
                if (!exitedButton.IsEnabled)
                    return;

                // Leaving a checked box does not reset it to the unselected style.
                if (exitedButton.Checked)
                    return;

                if (Resources.TryGetValue("ZPCheckboxWithTextUnselected", out var style))
                {
                    if (style is Style styleObject)
                        exitedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnCheckboxWithTextExited. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Pressed style applies only to unchecked boxes; the checked state is set in
        /// ProcessCheckboxWithTextClicked, not here.
        /// </summary>
        private void OnCheckboxWithTextPressed(object sender, EventArgs e)
        {
            try
            {
                ZPRadioButton? pressedButton = sender as ZPRadioButton;
                if (pressedButton == null)
                    return;

                if (!pressedButton.IsEnabled)
                    return;

                if (pressedButton.Checked)
                    return;

                if (Resources.TryGetValue("ZPCheckboxWithTextPressed", out var style))
                {
                    if (style is Style styleObject)
                        pressedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnRadioWithTextPressed. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Sets a single box to checked or unchecked, style first and flag second; unlike the radio
        /// and tab helpers, it leaves every other box unchanged.
        /// </summary>
        private void ProcessCheckboxWithTextClicked(ZPRadioButton clickedButton, bool doCheck)
        {
            try {
                if (doCheck) {
                    if (Resources.TryGetValue("ZPCheckboxWithTextSelected", out var style1)) {
                        if (style1 is Style styleObject1)
                            clickedButton.Style = styleObject1;
                    }
                    clickedButton.Checked = true;
                }
                else {
                    if (Resources.TryGetValue("ZPCheckboxWithTextUnselected", out var style1)) {
                        if (style1 is Style styleObject1)
                            clickedButton.Style = styleObject1;
                    }
                    clickedButton.Checked = false;
                }
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// Runs on each text change of an Editor and hands the restyling to UpdateEditorStyle.
        /// </summary>
        private void OnEditorTextChanged(object? sender, TextChangedEventArgs e)
        {
            try
            {
                Editor? editor = sender as Editor;
                if (editor == null)
                    return;

                UpdateEditorStyle(editor);
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnEditorTextChanged. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Makes the text italic while the editor is empty and plain once it holds text; a null
        /// Text leaves the font as it is.
        /// </summary>
        private void UpdateEditorStyle(Editor editor)
        {
            try
            {
                if (editor == null || editor.Text == null)
                    return;

                // FontAttributes is only assigned when it differs from the target value: typing
                // "a" into an empty italic editor switches it to None, later keystrokes change
                // nothing, and deleting the last character switches it back to Italic.
                if (editor.Text.Length == 0 && editor.FontAttributes != FontAttributes.Italic)
                {
                    editor.FontAttributes = FontAttributes.Italic;
                }
                else if (editor.Text.Length > 0 && editor.FontAttributes != FontAttributes.None)
                {
                    // Any other attribute, such as Bold, is replaced by None once text is present.
                    editor.FontAttributes = FontAttributes.None;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs on each text change of an Entry and passes the entry to UpdateEntryStyle.
        /// </summary>
        private void OnEntryTextChanged(object? sender, TextChangedEventArgs e)
        {
            try
            {
                Entry? entry = sender as Entry;
                if (entry == null)
                    return;

                UpdateEntryStyle(entry);
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnEntryTextChanged. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Chooses ZPEntryNoText for empty text and ZPEntryWithText otherwise, assigning the style
        /// on every change; a null Text skips it.
        /// </summary>
        private void UpdateEntryStyle(Entry entry)
        {
            try
            {
                if (entry == null || entry.Text == null)
                    return;

                if (entry.Text.Length == 0)
                {
                    if (Resources.TryGetValue("ZPEntryNoText", out var style1))
                    {
                        if (style1 is Style styleObject1)
                            entry.Style = styleObject1;
                    }
                }
                else
                {
                    if (Resources.TryGetValue("ZPEntryWithText", out var style1))
                    {
                        if (style1 is Style styleObject1)
                            entry.Style = styleObject1;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Hover handler for checkbox-style radio buttons, which use the ZPCheckbox keys rather
        /// than the ZPCheckboxWithText keys.
        /// </summary>
        private void OnRadioCheckboxEntered(object sender, PointerEventArgs e)
        {
            try
            {
                ZPRadioButton? hoverButton = sender as ZPRadioButton;
                if (hoverButton == null)
                    return;

                if (!hoverButton.IsEnabled)
                    return;

                if (hoverButton.Checked)
                    return;

                if (Resources.TryGetValue("ZPCheckboxHover", out var style))
                {
                    if (style is Style styleObject)
                        hoverButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnRadioCheckboxEntered. {ex.Message}"); } catch { }
            }
        }
        private void OnRadioCheckboxExited(object sender, PointerEventArgs e)
        {
            try
            {
                ZPRadioButton? exitedButton = sender as ZPRadioButton;
                if (exitedButton == null)
                    return;

                //Is the button enabled.
                if (!exitedButton.IsEnabled)
                    return;

                if (exitedButton.Checked)
                    return;

                if (Resources.TryGetValue("ZPCheckboxUnselected", out var style))
                {
                    if (style is Style styleObject)
                        exitedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnRadioCheckboxExited. {ex.Message}"); } catch { }
            }
        }
        private void OnRadioCheckboxPressed(object sender, EventArgs e)
        {
            try
            {
                ZPRadioButton? pressedButton = sender as ZPRadioButton;
                if (pressedButton == null)
                    return;

                if (!pressedButton.IsEnabled)
                    return;

                if (pressedButton.Checked)
                    return;

                if (Resources.TryGetValue("ZPCheckboxPressed", out var style))
                {
                    if (style is Style styleObject)
                        pressedButton.Style = styleObject;
                }
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnRadioCheckboxPressed. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Click entry point for checkbox-style radios; it runs the group logic only for an
        /// enabled, unchecked ZPRadioButton.
        /// </summary>
        private void OnRadioCheckboxClicked(object sender, EventArgs e)
        {
            try
            {
                ZPRadioButton? clickedButton = sender as ZPRadioButton;
                if (clickedButton == null)
                    return;

                if (!clickedButton.IsEnabled)
                    return;

                // Clicking a checked radio does nothing, so clicking a radio again cannot uncheck
                // it.
                if (clickedButton.Checked)
                    return;

                ProcessRadioCheckboxClicked(clickedButton);
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnRadioCheckboxClicked. {ex.Message}"); } catch { }
            }
        }
        /// <summary>
        /// Makes the clicked radio the only checked one among the ZPRadioButtons that share its
        /// RadioID.
        /// </summary>
        private void ProcessRadioCheckboxClicked(ZPRadioButton clickedButton)
        {
            try {
                // Collects every ZPRadioButton under Content into a list first, so Checked and
                // Style can be changed while looping.
                foreach (var button in VisualTreeElementExtensions.GetVisualTreeDescendants((IVisualTreeElement)Content)
                                                                 .Where(e => e is ZPRadioButton button)
                                                                 .Select(e => (ZPRadioButton)e)
                                                                 .ToList()) {
                    // The checked radio buttons of the clicked one's group (its RadioID, the share
                    // row's unique ID) are unchecked; other rows and the checkbox-with-text boxes
                    // keep their state.
                    if (button.Checked && button.RadioID == clickedButton.RadioID) {
                        if (Resources.TryGetValue("ZPCheckboxUnselected", out var style)) {
                            if (style is Style styleObject)
                                button.Style = styleObject;
                        }
                        button.Checked = false;
                    }
                }

                // Applied after the loop: with radios X (checked) and Y sharing RadioID 5 and Z
                // checked under RadioID 7, clicking Y leaves Y checked, X unchecked, and Z still
                // checked.
                if (Resources.TryGetValue("ZPCheckboxSelected", out var style1)) {
                    if (style1 is Style styleObject1)
                        clickedButton.Style = styleObject1;
                }

                // The flag is set even when the ZPCheckboxSelected key is missing, so the state
                // can change while the look stays the same.
                clickedButton.Checked = true;
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// Applies the same enabled and unchecked guards as OnRadioCheckboxClicked before passing
        /// the click to ProcessRadioWithTextClicked.
        /// </summary>
        private void OnRadioWithTextClicked(object sender, EventArgs e)
        {
            try
            {
                ZPRadioButton? clickedButton = sender as ZPRadioButton;
                if (clickedButton == null)
                    return;

                if (!clickedButton.IsEnabled)
                    return;

                if (clickedButton.Checked)
                    return;

                ProcessRadioWithTextClicked(clickedButton);
            }
            catch (Exception ex)
            {
                try { _logger?.Log($"Error OnRadioWithTextClicked. {ex.Message}"); } catch { }
            }
        }
    }
}
