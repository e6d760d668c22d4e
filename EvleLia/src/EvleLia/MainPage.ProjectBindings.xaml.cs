/*
 * Holds three static two-way bindings that link a ProjectModel's display name, user token and
 * folder to controls, so edits made in those controls are written back to the model.
 */
using Microsoft.Maui.Controls;
using GalmeFen.Models;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Binding.Create takes a typed lambda, so the property path is checked at compile time
        /// instead of being parsed from a string.
        /// </summary>
        private static readonly BindingBase ProjectNameBinding =
            Binding.Create(static (ProjectModel project) => project.DisplayName, BindingMode.TwoWay);

        private static readonly BindingBase ProjectUserTokenBinding =
            Binding.Create(static (ProjectModel project) => project.ProjectUserToken, BindingMode.TwoWay);

        private static readonly BindingBase ProjectFolderBinding =
            Binding.Create(static (ProjectModel project) => project.ProjectFolder, BindingMode.TwoWay);
    }
}
