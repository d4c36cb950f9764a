/*
 * Each test instance makes its own temporary folder for generated files and removes it on Dispose,
 * while fixture audio comes from Data/H beside this source file. Load drives AudioManager's
 * external loading coroutine through CoroutineWithData, steps two frames and reads the stored
 * result, so a load has to finish within those frames. The tests check the result type per file,
 * that a path loaded twice yields one clip, how long a clip plays, and what the pause menu's
 * volume arrows write to Persistence and the mixer.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

namespace RhythmDoctor.Tests;

// Audio files loaded from disk and played, and the volume settings applied to the mixer.
[Collection("Persistence")]
public class AudioTests : SceneTest, IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets a fresh folder named with a
	/// GUID, and Dispose deletes it with all its files.
	/// </summary>
	readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rd-audio-" + Guid.NewGuid().ToString("N"))).FullName;

	public void Dispose() => Directory.Delete(work, true);

	/// <summary>
	/// CallerFilePath is filled in at compile time with this source file's path, so the fixture
	/// folder is found next to the test sources rather than the build output.
	/// </summary>
	static string Folder([CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", "H");

	// A silent 16-bit mono WAV of 0.3 s at 8 kHz.
	static byte[] Wav()
	{
		var m = new MemoryStream();
		var w = new BinaryWriter(m);
		// The header gives a RIFF size of 36 plus 4800 data bytes and a 16-byte fmt chunk: format
		// 1 (PCM), 1 channel, 8000 Hz, 16000 bytes a second, 2-byte blocks of 16 bits. The 4800
		// bytes are 2400 samples, and 2400 / 8000 = 0.3 s.
		w.Write("RIFF"u8); w.Write(36 + 4800); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
		w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(4800); w.Write(new byte[4800]);
		return m.ToArray();
	}

	static RDAudioLoadResult Load(string path)
	{
		AudioManager audio = Singleton<AudioManager>.Instance;
		var load = new CoroutineWithData(audio, audio.FindOrLoadAudioClipExternal(path));
		TestScene.Frames(2);
		return (RDAudioLoadResult)load.result;
	}

	string Temp(string name, byte[] bytes)
	{
		string path = Path.Combine(work, name);
		// With null bytes no file is written, which gives the not-found case.
		if (bytes != null) File.WriteAllBytes(path, bytes);
		return path;
	}

	[Fact]
	public void WavAndMp3FilesLoadOnceAndPlayForTheirLength()
	{
		foreach (string path in new[] { Temp("song+1.wav", Wav()), Path.Combine(Folder(), "tone.mp3") })
		{
			RDAudioLoadResult result = Load(path);
			Assert.Equal(RDAudioLoadType.SuccessExternalClipLoaded, result.type);
			Assert.InRange(result.clip.length, 0.29f, 0.6f); // mp3 adds the encoder's padding
			// Loading the same path again must return the very same clip object, so a clip is
			// loaded only once per path.
			Assert.Same(result.clip, Load(path).clip);

			AudioSource source = AudioManager.PlayExternal(result.clip, AudioSettings.dspTime, 1f, false);
			TestScene.Frames(20);
			Assert.True(source.isPlaying);
			// The two waits add up to length×100 + 1 frames, the int cast dropping any fraction.
			// For the 0.3 s WAV that is 20 + 11 = 31, one past the clip's length in hundredths of
			// a second.
			TestScene.Frames((int)(result.clip.length * 100) - 19);
			Assert.False(source.isPlaying);
		}
	}

	[Fact]
	public void MissingDamagedAndUnknownFilesAreReportedAsSuch()
	{
		Assert.Equal(RDAudioLoadType.ErrorFileNotFound, Load(Temp("gone.ogg", null)).type);
		Assert.Equal(RDAudioLoadType.ErrorLoadingOggVorbis, Load(Temp("bad.ogg", new byte[64])).type);
		Assert.Equal(RDAudioLoadType.ErrorLoadingWAV, Load(Temp("bad.wav", new byte[64])).type);
		Assert.Equal(RDAudioLoadType.ErrorLoadingMP3, Load(Temp("bad.mp3", new byte[64])).type);
		// Valid WAV bytes under an unknown extension still fail, while zero bytes under .ogg, .wav
		// and .mp3 each give that format's own error, so the loader goes by the extension.
		Assert.Equal(RDAudioLoadType.ErrorFormatNotSupported, Load(Temp("song.xyz", Wav())).type);
	}

	[Fact]
	public void VolumeArrowsSetTheMixerChannelAndZeroSilencesIt()
	{
		Persistence.SetGameplayVolume(1);
		scrGameManager.LoadSavedVolumes();
		PauseMenuTests.Menu(PauseModeName.AudioSettings, (PauseModeName.AudioSettings,
			new[] { PauseMenuTests.Item(PauseContentName.GameplayVolume, PauseContentValueType.Int), PauseMenuTests.Item(PauseContentName.Back) }));

		TestScene.Press(KeyCode.RightArrow, 5);
		// Starting from 1, one RightArrow press raises the saved volume one step to 2.
		Assert.Equal(2, Persistence.GetGameplayVolume());

		TestScene.Press(KeyCode.LeftArrow, 5);
		TestScene.Press(KeyCode.LeftArrow, 5);
		// Two LeftArrow presses take it from 2 to 0, where the mixer's GameplayVolume parameter
		// sits at -80 dB, the bottom of Unity's mixer range.
		Singleton<AudioManager>.Instance.Mixer.GetFloat("GameplayVolume", out float db);
		Assert.Equal(-80f, db);
	}

	[Fact]
	public void SoundFileTestPlaysTheTypedPath()
	{
		var opener = new GameObject("SoundFileOpener").AddComponent<SoundFileOpener>();
		// The AudioSource goes on the opener's own object, and the test expects PlayFile to play
		// through it.
		AudioSource source = opener.gameObject.AddComponent<AudioSource>();
		opener.pathBox = new GameObject("Path").AddComponent<InputField>();
		opener.pathBox.text = Path.Combine(Folder(), "tone.ogg");

		opener.PlayFile();
		TestScene.Frames(1);
		Assert.True(source.isPlaying);
	}
}
