/*
 * Contract for objects that own an Inbox and may contain sub-objects, with events announcing added
 * or removed sub-objects. Inbox itself holds only a name and leaves ID, type, uploading and
 * listing to subclasses.
 */
namespace Zaldaro.BasicServicesModel
{
    public delegate void SubObjectAddedDelegate(IObjectWithInbox SubObject);
    public delegate void SubObjectRemovedDelegate(IObjectWithInbox SubObject);

    public interface IObjectWithInbox
    {
        string Name { get; }
        Inbox ObjectInbox { get; }
        IObjectWithInbox[] GetSubObjects();
        event SubObjectAddedDelegate SubObjectAdded;
        event SubObjectRemovedDelegate SubObjectRemoved;
    }

    public abstract class Inbox
    {
        private string _Name;

        protected Inbox(string Name)
        {
            _Name = Name;
        }

        public string Name
        {
            get { return _Name; }
        }

        public abstract ulong ID { get; }

        public abstract string InboxType { get; }

        public abstract void UploadFiles(ZaldaroFile[] files);

        public abstract ZaldaroFileInfo[] ListFiles();
    }
}
