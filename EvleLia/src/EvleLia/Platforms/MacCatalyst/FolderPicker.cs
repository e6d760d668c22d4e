using Foundation;
using UIKit;
using EvleLia.Helper;
using EvleLia.PlatformsInterfaces;

namespace EvleLia.Platforms.MacCatalyst
{
    public class FolderPicker : IFolderPicker
    {
        internal class PickerDelegate : UIDocumentPickerDelegate
        {
            public Action<NSUrl[]?>? PickHandler { get; set; }

            public override void WasCancelled(UIDocumentPickerViewController controller)
            {
                PickHandler?.Invoke(null);
            }

            public override void DidPickDocument(UIDocumentPickerViewController controller, NSUrl[] urls)
            {
                PickHandler?.Invoke(urls);
            }

            /// <summary>
            /// Older single-URL callback, wrapped in an array so both paths share one handler.
            /// </summary>
            public override void DidPickDocument(UIDocumentPickerViewController controller, NSUrl url)
            {
                PickHandler?.Invoke([url]);
            }
        }

        /// <summary>
        /// Only the first URL is used; cancellation or an empty result yields an empty string,
        /// which is then formatted like any path. TrySet calls ignore a second completion.
        /// </summary>
        static void GetFileResults(NSUrl[]? urls, TaskCompletionSource<string?> tcs)
        {
            try
            {
                var str = urls?[0]?.ToString() ?? "";
                str = PathFormatter.FormatPath(str);
                tcs.TrySetResult(str);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
        }

        /// <summary>
        /// 
        /// This Class configures the native UIKIT Document Picker
        /// 
        /// The UIDocumentPickerViewController class definition specifies the
        /// exposed members of this API :
        /// 
        /// https://learn.microsoft.com/en-us/dotnet/api/uikit.uidocumentpickerviewcontroller?view=xamarin-ios-sdk-12
        /// 
        /// In this code,
        /// The "public.folder" determines that only folders will be available from
        /// the Document Picker UI.
        ///
        /// UIDocumentPickerMode.Open represents the “Open” command from apple’s
        /// Mac OS UI UIKit.
        ///
        /// Once prepared, this Controller is presented to the user essentially as
        /// a modal dialog by calling PresentViewController() on the view controller
        /// returned by Platform.GetCurrentUIViewController().
        ///
        /// Keep in mind that the native UIKit UIDocumentPickerViewController class 
        /// also supports the 'Save As' command as well as the ability to select one,
        /// or multiple files.
        /// </summary>
        public async Task<string?> PickFolderAsync()
        {
            // "public.folder" limits the picker to folders; Open mode gives access to the item in
            // place rather than a copy.
            UIDocumentPickerViewController viewcontroller = new UIDocumentPickerViewController(["public.folder"],
                                                        UIDocumentPickerMode.Open);
            var tcs = new TaskCompletionSource<string?>();

            // The picker keeps only a weak reference to its delegate, so this closure must
            // complete the task source for the awaiting caller.
            viewcontroller.Delegate = new PickerDelegate
            {
                PickHandler = urls => GetFileResults(urls, tcs)
            };

            // If no current view controller exists, nothing is presented and the returned task
            // never completes.
            Microsoft.Maui.ApplicationModel.Platform.GetCurrentUIViewController()?
                .PresentViewController(viewcontroller, true, null);

            return await tcs.Task;
        }

        internal class UIPresentationControllerDelegate : UIAdaptivePresentationControllerDelegate
        {
            private Action? dismissHandler;

            internal UIPresentationControllerDelegate(Action dismissHandler)
            {
                this.dismissHandler = dismissHandler;
            }

            /// <summary>
            /// The handler is cleared after dismissal so the later Dispose call does not invoke it
            /// a second time.
            /// </summary>
            public override void DidDismiss(UIPresentationController presentationController)
            {
                dismissHandler?.Invoke();

                dismissHandler = null;
            }

            protected override void Dispose(bool disposing)
            {
                dismissHandler?.Invoke();

                base.Dispose(disposing);
            }
        }
    }
}
