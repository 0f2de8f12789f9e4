/*
 * Defines single-character codes for named events and a small type that pairs one code with a
 * string value. EventKeys holds only internal constants and nothing here reads or maps them, so
 * the code that consumes an Event decides what its Value means for each key.
 */
namespace Branevan.Models
{
    class Event
    {
        /// <summary>
        /// Both the key and the value stay settable after construction, so an Event can be reused
        /// or changed in place.
        /// </summary>
        public Event( char key, string val)
        {
            Key = key;
            Value = val;
        }

        public char Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Every constant has a distinct character, drawn from lowercase letters, uppercase letters and
    /// punctuation, so keys must be compared as exact chars: 'N' and 'n' are different events.
    /// </summary>
    class EventKeys
    {
        internal const char START = '!';
		internal const char DEVICE_INFO = 'e';
        internal const char DEVICE_ONLINE = 'm';
        internal const char DEVICE_OFFLINE = 'n';
        internal const char PHOTO_RECEIVED = 'o';
        internal const char PHOTOS_RECEIVED = 'N';
        internal const char SIGN_IN = '#';
        internal const char SIGN_UP = '$';
        internal const char LOG_OUT = 'l';
        /// <summary>
        /// '\"' is the escaped double-quote, a single char like the other codes.
        /// </summary>
        internal const char SIGN_IN_AUTO = '\"';
        internal const char DEVICES_SHOWN = 'p';
        internal const char LAST_TRANSFERRED_PHOTOS = 'r';
        internal const char ABOUT = 's';
        internal const char SETTINGS = '+';
        internal const char ENCRYPT = 'u';
        internal const char DECRYPT = 'v';
        internal const char PASSWORD_SET = 'z';
        internal const char PASSWORD_RESET = 'w';
        internal const char UP_BUTTON = 'y';
        internal const char FOLDER_CLICKED = 'x';
        internal const char PICTURE_CLICKED = 'q';
        internal const char HOME_CLICKED = 'A';
        internal const char PRESENTATION_STARTED = 'B';
        internal const char SHOW_PICTURES = 'C';
        internal const char COPY = 'D';
        internal const char CUT = 'E';
        internal const char DELETE = 'F';
        internal const char PASTE = 'M';
        internal const char RENAME = 'G';
        internal const char NEW_FOLDER = 'H';
        internal const char NEXT_PICTURE = 'I';
        internal const char PREV_PICTURE = 'J';
        internal const char EXIT = '%';
        internal const char HIDE = 'K';
        internal const char SHOW = 'L';
        internal const char LOCATION = 'f';
        internal const char UNHANDLED_EXCEPTION = 'R';
        internal const char ERROR = 'S';
        internal const char UPDATE_DOWNLOADED = 'O';
        internal const char UPDATE_RESTART = 'P';
        internal const char ROTATE = 'T';
        internal const char START_PRESENTATION = 'U';
        internal const char PAUSE_PRESENTATION = 'V';
        internal const char GALLERY = '*';
        internal const char ONLY_ONE_DEVICE = 'Z';
        /// <summary>
        /// The four tutorial codes are consecutive ASCII punctuation, ',' through '/', so they
        /// differ by exactly one in value.
        /// </summary>
        internal const char TUTORIAL1 = ',';
        internal const char TUTORIAL2 = '-';
        internal const char TUTORIAL3 = '.';
        internal const char TUTORIAL4 = '/';
    }
}
