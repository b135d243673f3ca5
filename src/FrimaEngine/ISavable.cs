using System.IO;

namespace FrimaEngine
{
	/// <summary>
	/// Data that the profile saves to its file and reads back: each savable writes and reads its
	/// own fields, and resets them when there is nothing to read.
	/// </summary>
	public interface ISavable
	{
		void OnSaveToFile(BinaryWriter aWriter);

		void OnLoadFromFile(BinaryReader aReader, int aVersion);

		void OnResetData();

		void OnSaveToCloud(string aGuidSave);

		string OnLoadToCloud();

		int GetSaveVersion();
	}
}
