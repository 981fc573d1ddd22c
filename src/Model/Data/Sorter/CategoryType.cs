namespace Model.Data.Sorter
{
    /// <summary>
    /// Defines the type of data that a specific extension is known for
    /// </summary>
    public enum CategoryType
    {
        NULL = -1,
        /// <summary>
        /// Members after NULL count up implicitly from zero, so inserting one shifts every later
        /// value.
        /// </summary>
        Unknown,
        Compressed,
        Databases,
        Documents,
        Email,
        Executable,
        Graphics,
        Multimedia,
        Spreadsheets,
        Text,
        XML,
        Chats,
        Encrypted,
        /// <summary>
        /// MaxCategory follows the last real category and equals their count.
        /// </summary>
        MaxCategory,
        /// <summary>
        /// Names the detector and the icons use for the same categories.
        /// </summary>
        Unset = NULL,
        Undetected = Unknown,
        Pictures = Graphics,
        Sounds = Multimedia
    }
}
