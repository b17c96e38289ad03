namespace AirKnight
{
#if WINDOWS || XBOX
    static class Program
    {
        static void Main(string[] args)
        {
            using (AirKnight game = new AirKnight(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                game.Run();
            }
        }
    }
#endif
}
