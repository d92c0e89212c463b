/*
 * One shared instance holds the output size, 1920 by 1080 until changed.
 */
namespace SynapseRack.ModularSystemV2
{
    public class GlobalSettings
    {
        public static GlobalSettings Instance { get; } = new GlobalSettings();

        // The program's output size.
        public int Global_x_width = 1920;
        public int Global_y_height = 1080;
    }
}
