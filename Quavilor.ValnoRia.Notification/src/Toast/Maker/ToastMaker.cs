/*
 * Generic base that turns an inter-process message into toast XML and shows it under the message's
 * group and tag. BuildToastXml creates a fresh ToastData and then calls Initialize, SetImage,
 * SetAudio and SetAction in that order. This lets subclasses set text first and then add an image,
 * a sound and buttons to the same object. Only Initialize must be overridden. The other hooks
 * default to no sound, no actions, an empty icon source and a non-ghost toast.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;
using Windows.ApplicationModel.Resources;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public abstract class ToastMaker<T> where T : IInterProcessMessage
    {
        protected const string AssetsImagePathName = "Assets";
        protected const string AppDataLocalPathPrefix = "ms-appdata:///local/";

        protected ToastData Toast;
        protected T Message;

        private ResourceLoader resourceContainer;

        protected abstract void Initialize();

        public ToastMaker(T message)
        {
            Message = message;
            resourceContainer = ResourceLoader.GetForViewIndependentUse();
        }

        public void Show()
        {
            ShowToastNotification.ShowToast(BuildToastXml(), Message.GetGroup(), Message.GetTag(), null, GetIsGhostToast());
        }

        /// <summary>
        /// Toast is replaced on every call. A subclass may reassign it in Initialize, but not in a
        /// later step, or the image and actions would be lost.
        /// </summary>
        protected string BuildToastXml()
        {
            Toast = new ToastData();
            Initialize();
            SetImage();
            SetAudio();
            SetAction();
            return Toast.GetToastXmlString();
        }

        protected virtual bool GetIsGhostToast()
        {
            return false;
        }

        /// <summary>
        /// The default always adds an app-logo image, even when GetIconSource returns an empty
        /// string.
        /// </summary>
        protected virtual void SetImage()
        {
            AddImage(PlacementOption.AppLogoOverride, GetIconSource());
        }

        protected void AddImage(PlacementOption placementOption, string source)
        {
            ToastImage image = new ToastImage
            {
                Placement = placementOption,
                Source = source
            };
            Toast.Images.Add(image);
        }

        protected virtual void SetAudio()
        { }

        protected virtual void SetAction()
        { }

        protected virtual string GetIconSource()
        {
            return string.Empty;
        }

        protected string GetResourceString(string resource)
        {
            return resourceContainer.GetString(resource);
        }

        /// <summary>
        /// Returns the ToastData from the latest build, or null before the first one.
        /// </summary>
        internal ToastData GetToast()
        {
            return this.Toast;
        }
    }
}
