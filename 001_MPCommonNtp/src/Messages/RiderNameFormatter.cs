namespace MPCommon.Messages
{
    public static class RiderNameFormatter
    {
        /// <summary>
        /// NameShort: first name and the initial of the last name ("Jane D."); NameLong: first and
        /// last name. Without a first name, the username.
        /// </summary>
        public static string FormatName(RiderDisplayStyle style, string username, string firstname, string lastname)
        {
            firstname = firstname?.Trim();
            lastname = lastname?.Trim();
            if (string.IsNullOrEmpty(firstname))
            {
                return username;
            }
            if (string.IsNullOrEmpty(lastname))
            {
                return firstname;
            }
            return style == RiderDisplayStyle.NameShort ? $"{firstname} {lastname.Substring(0, 1)}." : $"{firstname} {lastname}";
        }
    }
}
