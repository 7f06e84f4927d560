/*
 * Decodes image bytes with System.Drawing and writes the decoded image to the given path.
 * Image.Save(string) chooses the encoder from the decoded image's own format, not from the file
 * extension or the method's name.
 */
using System;
using System.Drawing;
using System.IO;

namespace Jaldalix.CameraControllers
{
	public static class PhotoSaver
	{
		public static void SaveJpgImageToFile(string pathToFile, byte[] bytesOfImage)
		{
			// The stream must stay open while the image is in use, which the nested using blocks
			// ensure. Unreadable bytes make FromStream throw.
			using (MemoryStream memoryStream = new MemoryStream(bytesOfImage))
			{
				using (Image image = Image.FromStream(memoryStream))
				{
					image.Save(pathToFile);
					Console.WriteLine("Image saved");
				}
			}
		}
	}
}
