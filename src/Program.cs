namespace solitaire {
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args) {
            // The using block disposes the game when Run returns, including when Run throws.
            using (var game = new Game()) {
                game.Run();
            }
        }
    }
}
