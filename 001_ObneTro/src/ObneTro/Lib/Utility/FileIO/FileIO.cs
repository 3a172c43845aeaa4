/*
 * Reads and writes whole text files, optionally through Crypt encryption, in blocking and
 * thread-based variants. A write goes to a sibling temp file, which is then copied over the target
 * and deleted. A read returns null when the file cannot be read, then passes the text through
 * DecryptString, which leaves text that is not Base64 unchanged.
 */
namespace ObneTro.Lib.Utility.FileIO
{
	using ObneTro.Lib.Unity.Log;
	using ObneTro.Lib.Utility.Crypt;
	using System;
	using System.IO;
	using System.Threading;



	public static class FileIO
	{

		public static Boolean WriteStringToFile(String filePath, String dataString, Boolean overwrite = true)
		{

			// Empty text is not written, so an existing file keeps its old content and the method
			// returns false.
			if (String.IsNullOrEmpty(dataString) || String.IsNullOrEmpty(filePath))
			{
				return false;
			}

			try
			{
				// For example, "saves/game.json" uses "saves/game_temp.json" as its temp file.
				String tempFilePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "_temp" + Path.GetExtension(filePath));

				using (FileStream fs = new FileStream(tempFilePath, FileMode.Create))
				using (StreamWriter writer = new StreamWriter(fs))
				{
					writer.Write(dataString);
				}

				// With overwrite false and an existing target, File.Copy throws and the method
				// returns false.
				File.Copy(tempFilePath, filePath, overwrite);
				File.Delete(tempFilePath);
				return true;

			}
			catch (Exception e)
			{
				Logging.LogException(e);

				return false;
			}

		}

		public static void WriteStringToFileAsync(String filePath, String dataString, Action<Boolean> callback = null, Boolean overwrite = true)
		{

			// Each call starts its own thread, and callback runs on that thread, not on the
			// caller's.
			Thread thread = new Thread(
				delegate ()
				{
					Boolean success = WriteStringToFile(filePath, dataString, overwrite);
					callback?.Invoke(success);
				}
			);
			thread.Start();
		}



		public static Boolean WriteStringToFileEncrypt(String filePath, String dataString, Boolean overwrite)
		{
			String encryptDataString = Crypt.EncryptString(dataString);
			return WriteStringToFile(filePath, encryptDataString, overwrite);
		}

		public static void WriteStringToFileEncryptAsync(String filePath, String dataString, Action<Boolean> callback = null, Boolean overwrite = true)
		{

			Thread thread = new Thread(
				delegate ()
				{
					String encryptedString = Crypt.EncryptString(dataString);
					Boolean success = WriteStringToFile(filePath, encryptedString, overwrite);
					callback?.Invoke(success);
				}
			);
			thread.Start();
		}

		public static String ReadFileStream(String filePath)
		{

			try
			{
				using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
				using (StreamReader reader = new StreamReader(fs))
				{
					return reader.ReadToEnd();
				}
			}
			catch
			{
				// Any failure, not only a missing file, gives null.
				return null; //File not found				

			}


		}

		public static String ReadFileToString(String filePath)
		{
			return Crypt.DecryptString(ReadFileStream(filePath));


		}

		public static void ReadFileToStringAsync(String filePath, Action<String> callback)
		{


			Thread thread = new Thread(
				delegate ()
				{

					String decryptedString = Crypt.DecryptString(ReadFileStream(filePath));
					callback.Invoke(decryptedString);
				}
			);
			thread.Start();
		}

		public static Boolean IsFileLocked(FileInfo file)
		{
			FileStream stream = null;

			try
			{
				// Opens the file exclusively. A missing file raises FileNotFoundException, which
				// is an IOException, so it also reports true.
				stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
			}
			catch (IOException)
			{
				return true;
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
			return false;
		}

	}
}
