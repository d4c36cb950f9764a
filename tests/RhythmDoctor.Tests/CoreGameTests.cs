/*
 * Checks that values written through Persistence are read back by another load of the game.
 * NextStart loads the game's assembly anew into a collectible load context, so its statics start
 * empty and learn only what it reads from the data folder. Tests reach that load by reflection
 * through Call and unload it on Dispose. Arguments and results cross as plain types, since that
 * load's enums are types distinct from these.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using RDTools;
using UnityEngine;

namespace RhythmDoctor.Tests;

// A second start of the program: the game and the stand-ins loaded afresh (new statics), reading the same data folder.
sealed class NextStart : IDisposable
{
	private readonly AssemblyLoadContext context = new AssemblyLoadContext("next start", isCollectible: true);
	private readonly Assembly game;

	public NextStart()
	{
		string dir = Path.GetDirectoryName(typeof(Persistence).Assembly.Location);
		// Assemblies the new context asks for are loaded from the game's folder by simple name;
		// when no such file exists, returning null lets the lookup fail.
		context.Resolving += (ctx, name) =>
		{
			string path = Path.Combine(dir, name.Name + ".dll");
			return File.Exists(path) ? ctx.LoadFromAssemblyPath(path) : null;
		};
		game = context.LoadFromAssemblyPath(typeof(Persistence).Assembly.Location);
	}

	public object Call(string type, string method, object[] args = null)
	{
		args ??= Array.Empty<object>();
		// Takes the first public static method with this name and argument count whose parameters
		// fit the arguments. A null fits only a by-ref parameter, so an array of nulls can call a
		// method with out parameters, and reflection writes their results back into that array.
		MethodInfo m = game.GetType(type).GetMethods(BindingFlags.Public | BindingFlags.Static)
			.First(mi => mi.Name == method && mi.GetParameters().Length == args.Length && mi.GetParameters()
				.Zip(args, (p, a) => a == null ? p.ParameterType.IsByRef : p.ParameterType.IsInstanceOfType(a)).All(ok => ok));
		return m.Invoke(null, args);
	}

	public void Dispose() => context.Unload();
}

[Collection("Persistence")]
public class CoreGameTests : SceneTest
{
	[Fact]
	public void SettingChangedInThePauseMenuIsReadBackByTheNextStart()
	{
		bool before = Persistence.GetTapsOnly();
		PauseMenuTests.Menu(PauseModeName.AccessibilitySettings, (PauseModeName.AccessibilitySettings,
			new[] { PauseMenuTests.Item(PauseContentName.TapsOnly, PauseContentValueType.Bool), PauseMenuTests.Item(PauseContentName.Back) }));

		// The arrow toward the opposite of the stored value flips the taps-only item.
		TestScene.Press(before ? KeyCode.LeftArrow : KeyCode.RightArrow, 5);

		Assert.Equal(!before, Persistence.GetTapsOnly());
		Assert.Equal(!before, scnGame.tapsOnly);
		using var next = new NextStart();
		Assert.Equal(!before, (bool)next.Call("Persistence", "GetTapsOnly"));
	}

	[Fact]
	public void CalibrationStepsLandInPersistence()
	{
		(float v, float i, float latency) = (RDCalibration.calibration_v, RDCalibration.calibration_i, RDCalibration.latency);
		RDCalibration.IncreaseCalibration();
		RDCalibration.DecreaseCalibrationV();
		RDCalibration.IncreaseLatency();
		Persistence.GetCalibrationValues(out float v2, out float i2, out _, out float latency2);
		Assert.Equal(i + 0.01f, i2, 4);
		Assert.Equal(v - 0.01f, v2, 4);
		Assert.Equal(latency + 0.1f, latency2, 4);

		using var next = new NextStart();
		// One null per out parameter, in order: visual, input, an unchecked third, and latency.
		object[] args = new object[4];
		next.Call("Persistence", "GetCalibrationValues", args);
		Assert.Equal(v2, (float)args[0]);
		Assert.Equal(i2, (float)args[1]);
		// Each start sets the audio latency to the platform's (RDCalibration.Setup).
		Assert.Equal(scnBase.isMobile ? 1f : 0.6f, (float)args[3], 3);
	}

	[Fact]
	public void FirstStartGivesCalibrationItsPlatformPresets()
	{
		string saved = Environment.GetEnvironmentVariable("RHYTHMDOCTOR_DATA"), folder = Path.Combine(Path.GetTempPath(), "rd-first-start-" + Guid.NewGuid().ToString("N"));
		// A new empty data folder, so the fresh load finds no saved calibration.
		Environment.SetEnvironmentVariable("RHYTHMDOCTOR_DATA", folder);
		try
		{
			// Disposed at the end of the try, so the load context is unloaded before the finally
			// deletes the folder.
			using var first = new NextStart();
			object[] args = new object[4];
			first.Call("Persistence", "GetCalibrationValues", args);
			Assert.NotEqual((float)RDCalibration.NotSet, (float)args[0]);
			Assert.Equal((float)args[0] + 0.03f, (float)args[1], 3); // desktop: input = visual + 0.03 when slamming
		}
		finally
		{
			// Put back so later loads read the usual data folder.
			Environment.SetEnvironmentVariable("RHYTHMDOCTOR_DATA", saved);
			Directory.Delete(folder, true);
		}
	}

	[Fact]
	public void LevelRanksKeepTheBestResultAndMarkFirstPasses()
	{
		Persistence.currentSlotIndex = 1;
		Persistence.DeleteSlotData(1);
		Assert.Equal(LevelState.NotAvailable, Persistence.GetStateFromLevel(Level.Lofi));
		// A rank of -1 stored with false turns NotAvailable into NotPassed.
		Persistence.SetLevelRank(Level.Lofi, (Rank)(-1), false);
		Assert.Equal(LevelState.NotPassed, Persistence.GetStateFromLevel(Level.Lofi));
		Persistence.SetLevelRank(Level.Lofi, Rank.A);
		Assert.Equal(GameResult.LevelJustPassed, Persistence.GetGameResult());
		// A worse rank later leaves the best one stored.
		Persistence.SetLevelRank(Level.Lofi, Rank.C);
		Assert.Equal(Rank.A, Persistence.GetLevelRank(Level.Lofi));
		Assert.True(Persistence.GetLevelRank(Level.Lofi).unlocksNightShift);
		Persistence.Copy(1, 2, false);
		Assert.Equal(Rank.A, Persistence.GetLevelRank(Level.Lofi, false, 2));

		using var next = new NextStart();
		// The new load reads slot 2, so the copy reached the data folder.
		Assert.Equal("A", next.Call("Persistence", "GetLevelRank", new object[] { "Lofi", false, 2 }).ToString());
	}
}
