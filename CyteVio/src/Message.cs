/*
 * Defines a text wire format for requests and replies. Each message type writes its fields in a
 * fixed order as Name|value pairs joined by '?', and parses the same shape back by splitting on
 * those separators and matching field names. The abstract base holds the two separators and a
 * constructor that parses raw text through the derived DeSerialize. RequestMessage carries an
 * action and a data string, while the reply types carry a Success/Failure indicator plus either a
 * string, a key/value list, a state and progress pair, or a list of file names, with the lists
 * using their own inner delimiters inside the Data value. Parsing ignores unknown names and leaves
 * missing fields at their defaults, but throws on a field without '|' and on enum or number text
 * it cannot parse.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CyteVio
{
    /// <summary>
    /// Wire format is "Name|value?Name|value". Values must not contain '|' or '?', or fields will
    /// split in the wrong place on the way back.
    /// </summary>
    public abstract class Message
    {
        /// <summary>
        /// Only the text between the first and second '|' is read back as the value, so a value
        /// written as "a|b" returns as "a".
        /// </summary>
        protected const char ATTRIBUTE_SEPARATOR = '|';
        /// <summary>
        /// A value containing '?' turns into an extra field when parsed, and that extra field
        /// throws unless it also contains '|'.
        /// </summary>
        protected const char PROPERTY_SEPARATOR = '?';

        /// <summary>
        /// Implementations write their fields in a fixed order, and the matching DeSerialize reads
        /// them back by name.
        /// </summary>
        public abstract string Serialize();
        /// <summary>
        /// Implementations overwrite only the fields named in the text and leave the rest
        /// untouched, so parsing into an instance that already holds values mixes old and new data.
        /// </summary>
        public abstract void DeSerialize(string rawMessage);

        public Message() { }

        /// <summary>
        /// Calls the virtual DeSerialize before the derived constructor body runs, so derived field
        /// initializers have already run but constructor code has not.
        /// </summary>
        public Message(string rawMessage)
        {
            this.DeSerialize(rawMessage);
        }
    }

	/// <summary>
	/// A reply carrying a Success/Failure indicator and free text. For example,
	/// ResponseMessage(Failure, "not found") serializes to ResponseIndicator|Failure?Data|not
	/// found.
	/// </summary>
	public class ResponseMessage : CyteVio.Message
	{
		public ResponseMessage()
		{
        }

        public ResponseMessage(string rawMessage)
            : base(rawMessage)
        {
        }

        /// <summary>
        /// Sets both fields directly without parsing, for building a reply to send.
        /// </summary>
        public ResponseMessage(CyteVio.ResponseMessage.ResponseCode responseInd, string data)
		{
            _responseIndicator = responseInd;
			_data = data;	
		}

        /// <summary>
        /// Members travel as their names, so renaming one changes the text on the wire. Enum.Parse
        /// also accepts numeric text, such as "1" for Failure.
        /// </summary>
        public enum ResponseCode
        {
            Success,
			Failure
		}
		/// <summary>
		/// Stays at Success, the enum's zero value, when the parsed text has no ResponseIndicator
		/// field.
		/// </summary>
		private ResponseCode _responseIndicator;
		private string _data;

        public override void DeSerialize(string rawMessage)
        {
            const string PROPERTY_RESPONSEINDICATOR = "ResponseIndicator";
            const string PROPERTY_DATA = "Data";

            string[] fields;
            string[] parts;
            string pName;
            string pValue;

            // An empty rawMessage still yields one empty field, which then fails at parts[1].
            fields = rawMessage.Split(PROPERTY_SEPARATOR);
            foreach (string field in fields)
            {
                // Each field must contain '|'. A field without one leaves parts[1] out of range
                // and throws. Unknown names are ignored.
                parts = field.Split(ATTRIBUTE_SEPARATOR);
                pName = parts[0];
                pValue = parts[1];
                switch (pName)
                {
                    case PROPERTY_RESPONSEINDICATOR:
                        // Case-insensitive parse. An unknown name throws ArgumentException.
                        _responseIndicator = (ResponseCode)Enum.Parse(typeof(CyteVio.ResponseMessage.ResponseCode), pValue, true);
                        break;
                    case PROPERTY_DATA:
                        _data = pValue;
                        break;
                }
            }
        }

        public override string Serialize()
        {
            const string PROPERTY_RESPONSEINDICATOR = "ResponseIndicator";
            const string PROPERTY_DATA = "Data";

            System.Text.StringBuilder rawMessage = new System.Text.StringBuilder();

            // DeSerialize matches fields by name, so it would also accept these two fields in the
            // reverse order.
            rawMessage.Append(PROPERTY_RESPONSEINDICATOR);
            rawMessage.Append(ATTRIBUTE_SEPARATOR);
            rawMessage.Append(this._responseIndicator.ToString());
            rawMessage.Append(PROPERTY_SEPARATOR);
            rawMessage.Append(PROPERTY_DATA);
            rawMessage.Append(ATTRIBUTE_SEPARATOR);
            // StringBuilder.Append skips a null string, so a null _data is written as "Data|" and
            // parses back as an empty string, not null.
            rawMessage.Append(this._data);

            return rawMessage.ToString();
        }

        public ResponseCode ResponseIndicator
        {
            get { return _responseIndicator; }
            set { _responseIndicator = value; }
        }

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

    }

	/// <summary>
	/// A request naming one Action plus a data string, for example RequestAction|PlayMedia?Data|x.
	/// </summary>
	public class RequestMessage : CyteVio.Message
	{
		public RequestMessage()
		{
		}

		/// <summary>
		/// Serialized by member name, so renaming or removing a member changes the text sent, and
		/// parsing the old name then throws ArgumentException.
		/// </summary>
		public enum Action
		{
			PlayMedia,
			StopMedia,
			PauseMedia,
			VolumeUp,
			VolumeDown,
			ToggleMute,
			GetPictureList,
			GetMovieList,
			GetAudioList,
			GetMediaMetadata,
            GetMediaState,
            NextMedia,
            PreviousMedia,
            PlayMediaFile
		}
		/// <summary>
		/// Stays at PlayMedia, the zero value, if no RequestAction field is parsed.
		/// </summary>
		private Action _action;
		private string _data;

        public override void DeSerialize(string rawMessage)
        {
            const string PROPERTY_REQUESTACTION = "RequestAction";
            const string PROPERTY_DATA = "Data";

            string[] fields;
            string[] parts;
            string pName;
            string pValue;

            fields = rawMessage.Split(PROPERTY_SEPARATOR);
            foreach (string field in fields)
            {
                // Same rule as in ResponseMessage: a field without '|' throws
                // IndexOutOfRangeException, and unknown names are skipped.
                parts = field.Split(ATTRIBUTE_SEPARATOR);
                pName = parts[0];
                pValue = parts[1];
                switch (pName)
                {
                    case PROPERTY_REQUESTACTION:
                        // The parse is case-insensitive, so "playmedia" is accepted.
                        _action = (Action)Enum.Parse(typeof(CyteVio.RequestMessage.Action), pValue, true);
                        break;
                    case PROPERTY_DATA:
                        _data = pValue;
                        break;
                }
            }
        }

        public override string Serialize()
        {
            const string PROPERTY_REQUESTACTION = "RequestAction";
            const string PROPERTY_DATA = "Data";

            System.Text.StringBuilder rawMessage = new System.Text.StringBuilder();

            rawMessage.Append(PROPERTY_REQUESTACTION);
            rawMessage.Append(ATTRIBUTE_SEPARATOR);
            rawMessage.Append(this._action.ToString());
            rawMessage.Append(PROPERTY_SEPARATOR);
            rawMessage.Append(PROPERTY_DATA);
            rawMessage.Append(ATTRIBUTE_SEPARATOR);
            rawMessage.Append(this._data);

            return rawMessage.ToString();
        }

        public Action RequestAction
        {
            get { return _action; }
            set { _action = value; }
        }

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }
	}

    /// <summary>
    /// A reply carrying key/value pairs packed into one Data value as key&lt;value items, each
    /// followed by '&gt;'.
    /// </summary>
    public class MediaMetadataMessage : CyteVio.Message
    {
        public MediaMetadataMessage() { }

        /// <summary>
        /// This does not chain to the base constructor, so _data is initialised before DeSerialize
        /// fills it.
        /// </summary>
        public MediaMetadataMessage(string rawMessage)
        {
            this.DeSerialize(rawMessage);
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes to it show up in Serialize. A null
        /// list makes Serialize throw when it enumerates the items.
        /// </summary>
        public MediaMetadataMessage(CyteVio.MediaMetadataMessage.ResponseCode responseInd, List<MediaMetadataItem> data)
        {
            _responseIndicator = responseInd;
            _data = data;
        }

        public enum ResponseCode
        {
            Success,
            Failure
        }
        private ResponseCode _responseIndicator;
        /// <summary>
        /// Created up front so that DeSerialize can Add to it. Parsing appends, so a second
        /// DeSerialize on the same instance adds to the existing items.
        /// </summary>
        private List<MediaMetadataItem> _data = new List<MediaMetadataItem>();

		/// <summary>
		/// A plain key/value pair. Neither part may contain '&lt;', '&gt;', '|' or '?' if it is to
		/// come back intact.
		/// </summary>
		public class MediaMetadataItem
		{
			public string Key;
			public string Value;

			public MediaMetadataItem(string pkey, string pvalue)
			{
				Key = pkey;
				Value = pvalue;
			}
		}

        public override void DeSerialize(string rawMessage)
        {
            const string PROPERTY_RESPONSEINDICATOR = "ResponseIndicator";
            const string PROPERTY_DATA = "Data";
            const char LIST_ITEM_DELIMITER = '>';
            const char ITEM_COMPONENT_DELIMITER = '<';

            string[] fields;
			
			string[] parts;
            string[] subParts;
			string pName;
            string pValue;
            string pKey;

            fields = rawMessage.Split(PROPERTY_SEPARATOR);
            foreach (string field in fields)
            {
                parts = field.Split(ATTRIBUTE_SEPARATOR);
                pName = parts[0];
                // pValue is reused below for each item's value once the Data text has already been
                // split.
                pValue = parts[1];
                switch (pName)
                {
                    case PROPERTY_RESPONSEINDICATOR:
                        _responseIndicator = (ResponseCode)Enum.Parse(typeof(CyteVio.MediaMetadataMessage.ResponseCode), pValue, true);
                        break;
                    case PROPERTY_DATA:
                        // Items read "key<value>". The trailing '>' from Serialize yields a final
                        // empty item, which is skipped.
                        foreach (string item in pValue.Split(LIST_ITEM_DELIMITER))
                        {
                            // Example: Data|Title<Song>Artist<Band> splits on '>' into
                            // "Title<Song", "Artist<Band" and "", giving two items. An item such
                            // as "a<b<c" keeps key a and value b, and c is dropped.
                            subParts = item.Split(ITEM_COMPONENT_DELIMITER);
                            // An item without '<' gets an empty value.
                            if (item.Length > 0)
                            {
                                if (subParts.Length > 1)
                                {
                                    pKey = subParts[0];
                                    pValue = subParts[1];
                                }
                                else
                                {
                                    pKey = subParts[0];
                                    pValue = string.Empty;
                                }
                                this._data.Add(new MediaMetadataItem(pKey, pValue));
                            }
                        }
                        break;
                }
            }
		}

        public override string Serialize()
        {
            const string PROPERTY_RESPONSEINDICATOR = "ResponseIndicator";
            const string PROPERTY_DATA = "Data";
            const char LIST_ITEM_DELIMITER = '>';
            const char ITEM_COMPONENT_DELIMITER = '<';

            System.Text.StringBuilder rawMessage = new System.Text.StringBuilder();

            rawMessage.Append(PROPERTY_RESPONSEINDICATOR);
            rawMessage.Append(ATTRIBUTE_SEPARATOR);
            rawMessage.Append(this._responseIndicator.ToString());
            rawMessage.Append(PROPERTY_SEPARATOR);
            rawMessage.Append(PROPERTY_DATA);
            rawMessage.Append(ATTRIBUTE_SEPARATOR);
            // Every item ends with '>', including the last, so [(Title, Song)] gives
            // Data|Title<Song>. An empty list gives Data| and parses back to no items.
            foreach (MediaMetadataItem item in _data)
            {
                rawMessage.Append(item.Key);
                rawMessage.Append(ITEM_COMPONENT_DELIMITER);
                rawMessage.Append(item.Value);
                rawMessage.Append(LIST_ITEM_DELIMITER);
            }
            return rawMessage.ToString();
        }

        public ResponseCode ResponseIndicator
        {
            get { return _responseIndicator; }
            set { _responseIndicator = value; }
        }

        public List<MediaMetadataItem> Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }

    /// <summary>
    /// A reply carrying an int state and a long progress value alongside the indicator, sent as
    /// three fields.
    /// </summary>
    public class MediaStateMessage : CyteVio.Message
    {
        public MediaStateMessage()
        {
        }

        public MediaStateMessage(string rawMessage)
            : base(rawMessage)
        {
        }

        /// <summary>
        /// Fills all three fields directly, for building a reply to send.
        /// </summary>
        public MediaStateMessage(MediaStateMessage.ResponseCode responseInd, int state, long progress)
        {
            _responseIndicator = responseInd;
            _state = state;
            _progress = progress;
        }

        public enum ResponseCode
        {
            Success,
            Failure
        }
        private ResponseCode _responseIndicator;
        /// <summary>
        /// Both stay 0 when their fields are absent from parsed text.
        /// </summary>
        private int _state;
        private long _progress;

        public override void DeSerialize(string rawMessage)
        {
            const string PROPERTY_RESPONSEINDICATOR = "ResponseIndicator";
            const string PROPERTY_STATE = "State";
            const string PROPERTY_PROGRESS = "Progress";

            string[] fields;
            string[] parts;
            string pName;
            string pValue;

            fields = rawMessage.Split(PROPERTY_SEPARATOR);
            foreach (string field in fields)
            {
                parts = field.Split(ATTRIBUTE_SEPARATOR);
                pName = parts[0];
                pValue = parts[1];
                switch (pName)
                {
                    case PROPERTY_RESPONSEINDICATOR:
                        _responseIndicator = (ResponseCode)Enum.Parse(typeof(CyteVio.MediaStateMessage.ResponseCode), pValue, true);
                        break;
                    case PROPERTY_STATE:
                        // Convert throws FormatException for non-numeric text. A null value parses
                        // as 0.
                        _state = Convert.ToInt32(pValue);
                        break;
                    case PROPERTY_PROGRESS:
                        // Text outside the long range throws OverflowException, and State does the
                        // same for text outside the int range.
                        _progress = Convert.ToInt64(pValue);
                        break;
                }
            }
        }

        public override string Serialize()
        {
            const string PROPERTY_RESPONSEINDICATOR = "ResponseIndicator";
            const string PROPERTY_STATE = "State";
            const string PROPERTY_PROGRESS = "Progress";

            System.Text.StringBuilder rawMessage = new System.Text.StringBuilder();

            // Writes three fields in order, for example
            // ResponseIndicator|Success?State|2?Progress|1500.
            rawMessage.Append(PROPERTY_RESPONSEINDICATOR);
            rawMessage.Append(ATTRIBUTE_SEPARATOR);
            rawMessage.Append(this._responseIndicator.ToString());
            rawMessage.Append(PROPERTY_SEPARATOR);
            rawMessage.Append(PROPERTY_STATE);
            rawMessage.Append(ATTRIBUTE_SEPARATOR);
            rawMessage.Append(this._state.ToString());
            rawMessage.Append(PROPERTY_SEPARATOR);
            rawMessage.Append(PROPERTY_PROGRESS);
            rawMessage.Append(ATTRIBUTE_SEPARATOR);
            rawMessage.Append(this._progress.ToString());

            return rawMessage.ToString();
        }

        public ResponseCode ResponseIndicator
        {
            get { return _responseIndicator; }
            set { _responseIndicator = value; }
        }

        public int State
        {
            get { return _state; }
            set { _state = value; }
        }

        public long Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }
    }

    /// <summary>
    /// A reply carrying a list of file entries. Only their display names are sent, joined by '&lt;'
    /// inside the Data value.
    /// </summary>
    public class FileListMessage : CyteVio.Message
    {
        public FileListMessage() { }

        /// <summary>
        /// Like MediaMetadataMessage, this avoids the base constructor so the list already exists
        /// before parsing.
        /// </summary>
        public FileListMessage(string rawMessage)
        {
            this.DeSerialize(rawMessage);
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later edits to it are what
        /// Serialize writes.
        /// </summary>
        public FileListMessage(CyteVio.FileListMessage.ResponseCode responseInd, List<FileItem> data)
        {
            _responseIndicator = responseInd;
            _data = data;
        }

        public enum ResponseCode
        {
            Success,
            Failure
        }
        private ResponseCode _responseIndicator;
        /// <summary>
        /// Created up front for DeSerialize to Add to. Parsing again appends to the list rather
        /// than replacing it.
        /// </summary>
        private List<FileItem> _data = new List<FileItem>();

        /// <summary>
        /// A display name containing '&lt;' comes back as two entries, and an empty display name in
        /// a one-item list comes back as no entries.
        /// </summary>
        public class FileItem
        {
            public string FullPath;
            public string DisplayName;

            public FileItem(string pfullPath, string pdisplayName)
            {
                FullPath = pfullPath;
                DisplayName = pdisplayName;
            }
        }

        public override void DeSerialize(string rawMessage)
        {
            const string PROPERTY_RESPONSEINDICATOR = "ResponseIndicator";
            const string PROPERTY_DATA = "Data";
            const char LIST_ITEM_DELIMITER = '<';

            string[] fields;

            string[] parts;
            string pName;
            string pValue;
            string pKey;

            fields = rawMessage.Split(PROPERTY_SEPARATOR);
            foreach (string field in fields)
            {
                parts = field.Split(ATTRIBUTE_SEPARATOR);
                pName = parts[0];
                pValue = parts[1];
                switch (pName)
                {
                    case PROPERTY_RESPONSEINDICATOR:
                        _responseIndicator = (ResponseCode)Enum.Parse(typeof(CyteVio.FileListMessage.ResponseCode), pValue, true);
                        break;
                    case PROPERTY_DATA:
                        // Only display names are sent, so FullPath always comes back empty. An
                        // empty Data value is an empty list.
                        if (pValue.Length > 0)
                        foreach (string item in pValue.Split(LIST_ITEM_DELIMITER))
                        {
                            // Example: Data|a<b yields two entries with empty FullPath and
                            // DisplayName a and b.
                            pKey = string.Empty;
                            pValue = item;

                            _data.Add(new FileItem(pKey, pValue));
                        }
                        break;
                }
            }
        }

        public override string Serialize()
        {
            // Any exception while building the text, such as a null list or a null entry, is
            // passed to Application.LogEntry.Write, and the method returns string.Empty instead of
            // throwing.
            try
            {
                const string PROPERTY_RESPONSEINDICATOR = "ResponseIndicator";
                const string PROPERTY_DATA = "Data";
                const char LIST_ITEM_DELIMITER = '<';

                System.Text.StringBuilder rawMessage = new System.Text.StringBuilder();

                rawMessage.Append(PROPERTY_RESPONSEINDICATOR);
                rawMessage.Append(ATTRIBUTE_SEPARATOR);
                rawMessage.Append(this._responseIndicator.ToString());
                rawMessage.Append(PROPERTY_SEPARATOR);
                rawMessage.Append(PROPERTY_DATA);
                rawMessage.Append(ATTRIBUTE_SEPARATOR);
                // An empty list leaves Data empty.
                if (_data.Count > 0)
                    rawMessage.Append(_data[0].DisplayName);

                // Writes '<' before each item after the first, so names a, b and c give a<b<c with
                // no trailing delimiter, unlike the '>' after every metadata item.
                for (int i = 1; i <= _data.Count - 1; i++)
                {
                    rawMessage.Append(LIST_ITEM_DELIMITER);
                    rawMessage.Append(_data[i].DisplayName);
                }

                return rawMessage.ToString();
            }
            catch (Exception ex)
            {
                Application.LogEntry.Write("Exception encountered: FileListMessage.Serialize");
                Application.LogEntry.Write(ex.ToString());
            }
            // Reached only after a caught exception. Passing this empty string to DeSerialize
            // fails at parts[1].
            return string.Empty;
        }

        public ResponseCode ResponseIndicator
        {
            get { return _responseIndicator; }
            set { _responseIndicator = value; }
        }

        /// <summary>
        /// Setting this to null makes Serialize return string.Empty and makes DeSerialize throw
        /// when it adds an entry.
        /// </summary>
        public List<FileItem> Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
