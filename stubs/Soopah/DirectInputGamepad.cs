namespace Soopah.Xna.Input { public class DirectInputGamepad { } }
