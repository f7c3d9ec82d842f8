/*
 * Guards graphics resource creation against a lost or missing graphics device. NewTexture2D first
 * blocks until the device is usable, then creates the texture inside the GameSFD lock, so creation
 * never overlaps other code holding that lock.
 */
using System.Threading;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    public static partial class Utils
    {
        public static Texture2D NewTexture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            WaitForGraphicsDevice();
            lock (GameSFD.GraphicsDeviceResourceObject)
            {
                return new Texture2D(graphicsDevice, width, height);
            }
        }

        public static void WaitForGraphicsDevice()
        {
            if (!Constants.WAIT_FOR_DEVICE)
            {
                return;
            }
            GraphicsDevice gd = GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice;
            if (gd == null || gd.GraphicsDeviceStatus == GraphicsDeviceStatus.Lost)
            {
                int counter = 0;
                ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, "Device lost. Waiting for device to come back.");

                // Polls every 100 ms with no timeout and rereads the device from the manager each
                // time. Every 30 polls, about three seconds, a reminder is logged.
                while (gd == null || gd.GraphicsDeviceStatus == GraphicsDeviceStatus.Lost)
                {
                    counter++;
                    Thread.Sleep(100);
                    gd = GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice;
                    if (counter % 30 == 0)
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, "Device missing. Waiting for device to find its way home.");
                    }
                }

                ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, "Device found home. Continuing execution.");
            }
        }
    }
}
