namespace log4net {
	/// <summary>
	/// The logger holder that 001 uses as <c>l.log</c>, and 002 and 003 as <c>log4net.l.log</c>.
	/// </summary>
	public static class l {
		public static readonly ILog log = LogManager.GetLogger("Privevex.Noah");
	}
}
