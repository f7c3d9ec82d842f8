namespace SFD.GUI
{
    /// <summary>
    /// Plain mutable data. Every field is public and starts at zero until set.
    /// </summary>
    public class Lamp
    {
        public int textureId;//The ID of the lamp type texture to draw
        public double winkTimer;
        public int X;//Lamp Position X
        public int Y;//Lamp Position Y
        public int colorId;//The color id of the color
    }
}
