namespace AirKnight
{
#if WINDOWS || XBOX
    static class Program
    {
        static void Main(string[] args)
        {
            using (AirKnight game = new AirKnight())
            {
                game.Run();
            }
        }
    }
#endif
}
