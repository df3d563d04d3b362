namespace BrileRex.Text
{
    /// <summary>
    /// Option set for Beaver Code markup conversion. Every flag starts as true, so callers switch
    /// off only what they do not want.
    /// </summary>
    public class BeaverCode
    {
        #region Properties
        /// <summary>
        /// Turns on/off auto-detection of URI's. On by default.
        /// </summary>
        public bool ParseAutoUri
        {
            get { return _ParseAutoUri; }
            set { _ParseAutoUri = value; }
        }
        /// <summary>
        /// Each property is a plain get and set over its backing field, with no validation.
        /// Changing a flag triggers nothing by itself and only affects conversion that reads it
        /// afterwards.
        /// </summary>
        private bool _ParseAutoUri = true;

        /// <summary>
        /// Turns on/off URI parsing (i.e. [url=http://www.google.com]). On by default.
        /// </summary>
        public bool ParseUri
        {
            get { return _ParseUri; }
            set { _ParseUri = value; }
        }
        private bool _ParseUri = true;

        /// <summary>
        /// Turns on/off image parsing. On by default.
        /// </summary>
        public bool ParseImages
        {
            get { return _ParseImages; }
            set { _ParseImages = value; }
        }
        private bool _ParseImages = true;

        /// <summary>
        /// Turns on/off similar character rendering (i.e. (c) renders as a copyright symbol). On by default.
        /// </summary>
        public bool ParseEmpathize
        {
            get { return _ParseEmpathize; }
            set { _ParseEmpathize = value; }
        }
        private bool _ParseEmpathize = true;

        /// <summary>
        /// Causes strong tags to be either replaced with HTML 'em' or 'b' tags, depending on their type.
        /// </summary>
        public bool ParseStrong
        {
            get { return _ParseStrong; }
            set { _ParseStrong = value; }
        }
        private bool _ParseStrong = true;

        /// <summary>
        /// Causes quote tags to be replaced with HTML 'blockquote' tags.
        /// </summary>
        public bool ParseQuotes
        {
            get { return _ParseQuotes; }
            set { _ParseQuotes = value; }
        }
        private bool _ParseQuotes = true;

        /// <summary>
        /// Causes Beaver Code to replace list tags with 'ul' and 'li' tags.
        /// </summary>
        public bool ParseLists
        {
            get { return _ParseLists; }
            set { _ParseLists = value; }
        }
        private bool _ParseLists = true;

        /// <summary>
        /// This turns on smilies.
        /// </summary>
        public bool ParseSmileys
        {
            get { return _ParseSmileys; }
            set { _ParseSmileys = value; }
        }
        private bool _ParseSmileys = true;

        /// <summary>
        /// This causes Beaver Code to turn newlines into \<br/\>'s.
        /// </summary>
        public bool ParseLineBreaks
        {
            get { return _ParseLineBreaks; }
            set { _ParseLineBreaks = value; }
        }
        private bool _ParseLineBreaks = true;

        /// <summary>
        /// This causes Beaver Code to change color tags into HTML 'span' tags.
        /// </summary>
        public bool ParseColors
        {
            get { return _ParseColors; }
            set { _ParseColors = value; }
        }
        private bool _ParseColors = true;

        /// <summary>
        /// This causes Beaver Code to turn size tags into HTML 'span' tags.
        /// </summary>
        public bool ParseSize
        {
            get { return _ParseSize; }
            set { _ParseSize = value; }
        }
        private bool _ParseSize = true;

        /// <summary>
        /// This turns on black-box removal of dangerous HTML. If you use ASP to do the same thing, and it works, you don't need this option.
        /// </summary>
        public bool ParseSafeHTML
        {
            get { return _ParseSafeHTML; }
            set { _ParseSafeHTML = value; }
        }
        /// <summary>
        /// Defaults to on, like every other option, so callers that already strip HTML elsewhere
        /// have to turn it off explicitly.
        /// </summary>
        private bool _ParseSafeHTML = true;

        /// <summary>
        /// This causes Beaver Code to substitute < and > for &lt; and &gt; so that unclaimed HTML won't interfere.
        /// </summary>
        public bool HTMLEncode
        {
            get { return _HTMLEncode; }
            set { _HTMLEncode = value; }
        }
        /// <summary>
        /// Encoding is on by default, so HTML in the input comes out as text unless this flag is
        /// cleared.
        /// </summary>
        private bool _HTMLEncode = true;

        /// <summary>
        /// Causes Beaver Code to obsfucate emails (replaces '@' with &#64).
        /// </summary>
        public bool HideEmails
        {
            get { return _HideEmails; }
            set { _HideEmails = value; }
        }
        private bool _HideEmails = true;
        #endregion
    }
}
