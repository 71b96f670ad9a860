namespace MisaLio.Member
{
    /// <summary>
    /// Explicit values 1 and 2. A default MemberPower is 0, which names neither.
    /// </summary>
    public enum MemberPower
    {
        SiteManager = 1,
        ForumManager = 2
    }
    /// <summary>
	/// How long a user's login stays valid.
	/// </summary>
    public enum LoginExpireType
    {
        /// <summary>
        /// Expire forever.
        /// </summary>
        ForEver = 0,

        /// <summary>
        /// Expire in one month.
        /// </summary>
        OneMonth = 1,

        /// <summary>
        /// Expire in one day.
        /// </summary>
        OneDay = 2,

        /// <summary>
        /// Expire in one hour.
        /// </summary>
        OneHour = 3,

        /// <summary>
        /// Expire when the browser is closed.
        /// </summary>
        OnlyInBrowser = 4,

        /// <summary>
        /// Remember me.
        /// </summary>
        rememberMe = 5,
    }
}
