using System;
using System.IO;

/// <summary>
/// A step of the first-time user experience that FTUEManager runs: it saves whether it is
/// complete, hooks on the game's managers once they exist to ask for its start, runs when
/// started and tells its listeners when it is over.
/// </summary>
public interface FTUE
{
	bool IsComplete { get; }

	// The early game is over once every step that belongs to it is complete
	bool IsEarlyGameFtue { get; }

	void Save(BinaryWriter aWriter);

	/// <summary>
	/// aVersion is the save format version, so a step reads only the fields that version holds.
	/// </summary>
	void Load(BinaryReader aReader, int aVersion);

	void ResetGame();

	/// <summary>
	/// Steps hook their start triggers here.
	/// </summary>
	void OnGameManagersCreated();

	void StartFTUE();

	void RegisterOnFTUEOver(Action<FTUE> aCallback);

	void UnregisterOnFTUEOver(Action<FTUE> aCallback);
}
