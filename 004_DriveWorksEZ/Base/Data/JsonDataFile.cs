using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// Reads the drive-model data files; enums are written by name.
	/// </summary>
	internal static class JsonDataFile
	{
		private static readonly JsonSerializerOptions options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };

		public static T Read<T>(string path)
		{
			return JsonSerializer.Deserialize<T>(File.ReadAllText(path), options);
		}
	}
}
