using System;

namespace EvleLia
{
public partial class MainPage : global::Microsoft.Maui.Controls.ContentPage {	
	object LoadManageProjectRowTemplate()
	{
		global::Microsoft.Maui.Controls.Style StyleResource(string key) =>
			(global::Microsoft.Maui.Controls.Style)(Resources.TryGetValue(key, out var value) ? value : global::Microsoft.Maui.Controls.Application.Current.Resources[key]);

		global::Microsoft.Maui.Controls.Grid __rootgrid;
		__rootgrid = new global::Microsoft.Maui.Controls.Grid();
		var __nameScope = new global::Microsoft.Maui.Controls.Internals.NameScope();
		global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(__rootgrid, __nameScope);
		var __lbl1ProjectName = new global::Microsoft.Maui.Controls.Label {
			StyleId = "ProjectName" };
		((global::Microsoft.Maui.Controls.Internals.INameScope)__nameScope).RegisterName ("ProjectName", __lbl1ProjectName);
		var __btn1Manage_ProjectName = new global::EvleLia.Controls.ZPProjectButton {
			StyleId = "ManageBtn" };
		((global::Microsoft.Maui.Controls.Internals.INameScope)__nameScope).RegisterName ("ManageBtn", __btn1Manage_ProjectName);
		var __ptrg3Manage_Project = new global::Microsoft.Maui.Controls.PointerGestureRecognizer();
		var __btn2ViewLoad_ProjectName = new global::EvleLia.Controls.ZPFolderButton {
			StyleId = "ViewLoadBtn" };
		((global::Microsoft.Maui.Controls.Internals.INameScope)__nameScope).RegisterName ("ViewLoadBtn", __btn2ViewLoad_ProjectName);
		var __ptrg4ViewLoad_Project = new global::Microsoft.Maui.Controls.PointerGestureRecognizer();
		__rootgrid.ColumnDefinitions = new global::Microsoft.Maui.Controls.ColumnDefinitionCollection(new global::Microsoft.Maui.Controls.ColumnDefinition(650), new global::Microsoft.Maui.Controls.ColumnDefinition(110), new global::Microsoft.Maui.Controls.ColumnDefinition(75));
		__rootgrid.Style = StyleResource("ZPTableContentGrid") ?? __rootgrid.Style;
		__rootgrid.ZIndex = (int)(0);
		__lbl1ProjectName.SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::GalmeFen.Models.ProjectModel, string>(
			w =>  ValueTuple.Create(w.DisplayName, true),
			null,
			new [] {
					new global::System.Tuple<global::System.Func<global::GalmeFen.Models.ProjectModel, object>, string>(static w => w, "DisplayName") })
		);
		global::Microsoft.Maui.Controls.Grid.SetColumn(__lbl1ProjectName, 0);
		__lbl1ProjectName.Style = StyleResource("ZPTableContentProjectName") ?? __lbl1ProjectName.Style;
		__rootgrid.Children.Add(__lbl1ProjectName);
		__btn1Manage_ProjectName.Text = "Settings";
		__btn1Manage_ProjectName.Style = StyleResource("ZPArrowButtonUnselected") ?? __btn1Manage_ProjectName.Style;
		global::Microsoft.Maui.Controls.Grid.SetColumn(__btn1Manage_ProjectName, 1);
		__btn1Manage_ProjectName.WidthRequest = (double)78;
		__btn1Manage_ProjectName.SetBinding(global::EvleLia.Controls.ZPProjectButton.ProjectUserTokenProperty, new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::GalmeFen.Models.ProjectModel, string>(
			w =>  ValueTuple.Create(w.ProjectUserToken, true),
			null,
			new [] {
					new global::System.Tuple<global::System.Func<global::GalmeFen.Models.ProjectModel, object>, string>(static w => w, "ProjectUserToken") })
		);
		__btn1Manage_ProjectName.Pressed += new global::System.EventHandler(this.OnArrowButtonPressed);
		__btn1Manage_ProjectName.Clicked += new global::System.EventHandler(this.OnManageProjectButtonClickedAsync);
		__ptrg3Manage_Project.PointerEntered += new global::System.EventHandler<global::Microsoft.Maui.Controls.PointerEventArgs>(this.OnArrowButtonEntered);
		__ptrg3Manage_Project.PointerExited += new global::System.EventHandler<global::Microsoft.Maui.Controls.PointerEventArgs>(this.OnArrowButtonExited);
		__btn1Manage_ProjectName.GestureRecognizers.Add(__ptrg3Manage_Project);
		__rootgrid.Children.Add(__btn1Manage_ProjectName);
		__btn2ViewLoad_ProjectName.Text = "Open";
		__btn2ViewLoad_ProjectName.Style = StyleResource("ZPViewButtonUnselected") ?? __btn2ViewLoad_ProjectName.Style;
		global::Microsoft.Maui.Controls.Grid.SetColumn(__btn2ViewLoad_ProjectName, 3);
		__btn2ViewLoad_ProjectName.SetBinding(global::EvleLia.Controls.ZPFolderButton.ProjectFolderProperty, new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::GalmeFen.Models.ProjectModel, string>(
			w =>  ValueTuple.Create(w.ProjectFolder, true),
			null,
			new [] {
					new global::System.Tuple<global::System.Func<global::GalmeFen.Models.ProjectModel, object>, string>(static w => w, "ProjectFolder") })
		);
		__btn2ViewLoad_ProjectName.Pressed += new global::System.EventHandler(this.OnViewButtonPressed);
		__btn2ViewLoad_ProjectName.Clicked += new global::System.EventHandler(this.OnViewButtonClickedAsync);
		__ptrg4ViewLoad_Project.PointerEntered += new global::System.EventHandler<global::Microsoft.Maui.Controls.PointerEventArgs>(this.OnViewButtonEntered);
		__ptrg4ViewLoad_Project.PointerExited += new global::System.EventHandler<global::Microsoft.Maui.Controls.PointerEventArgs>(this.OnViewButtonExited);
		__btn2ViewLoad_ProjectName.GestureRecognizers.Add(__ptrg4ViewLoad_Project);
		__rootgrid.Children.Add(__btn2ViewLoad_ProjectName);
		return __rootgrid;
	}
}
}
