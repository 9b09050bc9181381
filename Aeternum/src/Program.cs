namespace IxteTia.Aeternum
{
#if WINDOWS || XBOX
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			using (var game = new AeternumGame(args)) game.Run();
		}
	}
#endif
}
