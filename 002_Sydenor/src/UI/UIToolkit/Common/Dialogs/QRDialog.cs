/*
 * Builds a dialog that shows a title, a message and a QR code image made from the view model's
 * URL. Create instantiates the dialog asset and passes its root to the public constructor. That
 * constructor runs the protected one first, which finds the three named elements, and only then
 * calls SetData, because SetData writes to those fields. Escape just closes the dialog.
 */
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs
{

   
    /// <summary>
    /// Shows a QR code together with a title and an optional message.
    /// </summary>
    public class QRDialog : UitkDialog
    {
        #region <Public Area>

        #region <Properties>

        public override VisualElement Root { get; }

        public string Title
        {
            get => titleLabel.text;
            set => titleLabel.text = value;
        }

        public string Message
        {
            get => messageLabel.text;
            set
            {
                messageLabel.text = value;
                // An empty or null message also hides the label, so no blank line is left under
                // the title.
                messageLabel.SetDisplay(!string.IsNullOrEmpty(value));
            }
        }
        #endregion


        #region <Methods>
        
        public static QRDialog Create(QRDialogViewModel viewModel)
        {
            var asset = UitkScreensManager.Instance.GetDialogAsset<QRDialog>();
            var root = asset.Instantiate();
            return new QRDialog(root, viewModel);
        }

        public void SetData(QRDialogViewModel model)
        {
            // A null model leaves whatever the labels and image showed before.
            if (model == null)
                return;

            Title = model.Title;
            Message = model.Message;
            // The URL is turned into a texture each time data is set, so calling SetData again
            // replaces the QR code.
            image.image = QRCodeUtils.GetQRTexture(model.URL);
        }
        public override void OnEscape()
        {
            Close();
        }
        

        #endregion

        #region <Overridables>

       
        #endregion


        #region <Constructors>

        protected QRDialog(VisualElement root)
        {
            Root = root;
            // The element names must match those in the dialog asset, because the properties read
            // and write these labels directly.
            titleLabel = root.AssertQ<Label>("Title");
            messageLabel = root.AssertQ<Label>("Message");
            image = root.AssertQ<Image>("Image");
        }
        public QRDialog(VisualElement root, QRDialogViewModel viewModel) : this(root)
        {
            SetData(viewModel);
        }

        #endregion

        #endregion


        #region <Private Area>

        #region <Private Fields>

        private readonly Label titleLabel;
        private readonly Label messageLabel;
        private readonly Image image;
        #endregion

        #region <Private Methods>

        #endregion

        #endregion
    }
}
