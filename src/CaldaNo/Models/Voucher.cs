/*
 * Describes one photo or audio attachment of a record, with bindable state for its thumbnail and
 * play status. Each voucher gets its own uuid. Its thumbnail file name joins the record's uuid
 * with that uuid inside the storage folder.
 */
using System.IO;

using Newtonsoft.Json;

using Xamarin.Forms;

using CaldaNo.Helpers;
using CaldaNo.ViewModels;

namespace CaldaNo.Models
{
    public class Voucher : BaseViewModel
    {
        private bool _isPlaying;

        public enum Type { Photo, Audio }

        public string uuid { get; set; }
        public string path { get; set; }
        public string thumbnailPath { get; set; }
        public Type type { get; set; }

        [JsonIgnore]
        public ImageSource thumbnail
        {
            get
            {
                // Built anew from thumbnailPath on each read.
                return ImageSource.FromFile(thumbnailPath);
            }
        }

        public bool isPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                // Both notifications are raised because isNotPlaying is derived from the same
                // field.
                _isPlaying = value;
                OnPropertyChanged("isPlaying");
                OnPropertyChanged("isNotPlaying");
            }
        }

        public bool isNotPlaying
        {
            get
            {
                return ! _isPlaying;
            }
        }

        public Voucher(Record record, string path, Voucher.Type type)
        {
            uuid = Util.GenerateUuid();
            this.path = path;
            this.type = type;
            // With a null record the null-conditional yields null, which concatenates as an empty
            // string, so the file name then begins with "-".
            this.thumbnailPath = System.IO.Path.Combine(Storage.Path, record?.uuid + "-" + uuid + "-thumb.jpg");
        }
    }
}
