// Stand-in for UnityEngine.ParticleSystem: holds its settings (through Unity's module structs), its clock and the particles given or emitted; nothing is simulated or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

	public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

	public enum ParticleSystemSimulationSpace { Local, World, Custom }

	public class ParticleSystem : Component
	{
		readonly List<Particle> particles = new List<Particle>();
		bool playing, paused;
		// Module settings; the module structs read and write these.
		float simulationSpeed = 1f;
		bool prewarm, rotationEnabled;
		int maxParticles = 1000;
		MinMaxCurve gravityModifier, startLifetime = new MinMaxCurve(5f), rateOverTime = new MinMaxCurve(10f), velocityZ;
		MinMaxGradient startColor = new MinMaxGradient(Color.white);
		ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
		ParticleSystemSimulationSpace simulationSpace;
		Vector3 shapeScale = Vector3.one;
		readonly Dictionary<int, Sprite> sheetSprites = new Dictionary<int, Sprite>();

		public float time { get; set; }
		public uint randomSeed { get; set; }
		public int particleCount => particles.Count;
		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);
		public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
		public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);
		public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

		public void Play() { playing = true; paused = false; }

		public void Pause() => paused = true;

		public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			playing = paused = false;
			if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) particles.Clear();
		}

		// Moves the clock only (from 0 when restarting) and leaves the system paused, as Simulate does.
		public void Simulate(float t, bool withChildren = true, bool restart = true)
		{
			if (restart) { time = 0; particles.Clear(); }
			time += t;
			paused = true;
		}

		public void Emit(int count)
		{
			// Emitted particles all sit at the object's position with zero velocity; Unity places
			// them by the shape module and gives them start speed, lifetime and color.
			for (int i = 0; i < count && particles.Count < maxParticles; i++)
				particles.Add(new Particle { position = transform.position });
		}

		public int GetParticles(Particle[] particles)
		{
			int n = System.Math.Min(particles.Length, this.particles.Count);
			this.particles.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			this.particles.Clear();
			for (int i = 0; i < size; i++) this.particles.Add(particles[i]);
		}

		/// <summary>
		/// Carries only position and velocity; Unity's particle also has lifetime, size, color and
		/// rotation.
		/// </summary>
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
		}

		/// <summary>
		/// Holds only a constant; Unity's MinMaxCurve can also hold curves or a random range
		/// between two constants.
		/// </summary>
		public struct MinMaxCurve
		{
			public float constant { get; set; }
			public MinMaxCurve(float constant) => this.constant = constant;
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MinMaxGradient
		{
			public Color color { get; set; }
			public MinMaxGradient(Color color) => this.color = color;
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}

		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) => this.ps = ps;
			public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
			public bool prewarm { get => ps.prewarm; set => ps.prewarm = value; }
			public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
			public MinMaxCurve gravityModifier { get => ps.gravityModifier; set => ps.gravityModifier = value; }
			public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
			public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
			public ParticleSystemScalingMode scalingMode { get => ps.scalingMode; set => ps.scalingMode = value; }
			public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace; set => ps.simulationSpace = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) => this.ps = ps;
			public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem ps;
			internal ShapeModule(ParticleSystem ps) => this.ps = ps;
			public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem ps;
			internal VelocityOverLifetimeModule(ParticleSystem ps) => this.ps = ps;
			public MinMaxCurve z { get => ps.velocityZ; set => ps.velocityZ = value; }
		}

		public struct RotationOverLifetimeModule
		{
			readonly ParticleSystem ps;
			internal RotationOverLifetimeModule(ParticleSystem ps) => this.ps = ps;
			public bool enabled { get => ps.rotationEnabled; set => ps.rotationEnabled = value; }
		}

		public struct TextureSheetAnimationModule
		{
			readonly ParticleSystem ps;
			internal TextureSheetAnimationModule(ParticleSystem ps) => this.ps = ps;
			public void SetSprite(int index, Sprite sprite) => ps.sheetSprites[index] = sprite;
		}
	}
}
