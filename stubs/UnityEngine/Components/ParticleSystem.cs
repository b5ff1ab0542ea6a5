// Stands in for UnityEngine.ParticleSystem (+ Particle, EmissionModule) and ParticleSystemRenderer: holds the
// emitted particles, each living for its lifetime on Time.time. Particles are neither moved nor drawn; a system
// plays only once Play is called (no prefab sets playOnAwake here).
using System.Collections.Immutable;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			internal float _death; // Time.time at which it dies
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float size { get; set; }
			public float rotation { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public Color32 color { get; set; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem _ps;
			internal EmissionModule(ParticleSystem ps) { _ps = ps; }
			public bool enabled { get { return _ps._emissionEnabled; } set { _ps._emissionEnabled = value; } }
			public float rate { get { return _ps.emissionRate; } set { _ps.emissionRate = value; } }
		}

		// Immutable list: a copy made by Instantiate never shares later emissions with its source.
		ImmutableList<Particle> _particles = ImmutableList<Particle>.Empty;
		bool _playing, _paused;
		float _playStart;
		internal bool _emissionEnabled = true;

		public float emissionRate { get; set; } = 10f;
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public bool loop { get; set; } = true;
		public float duration { get; set; } = 5f;
		public bool playOnAwake { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public int maxParticles { get; set; } = 1000;

		// Playing until stopped, or until its duration has passed when it does not loop.
		public bool isPlaying
		{
			get
			{
				if (_playing && !_paused && !loop && Time.time - _playStart >= duration) _playing = false;
				return _playing && !_paused;
			}
		}
		public bool isPaused { get { return _paused; } }
		public bool isStopped { get { return !isPlaying && !_paused && particleCount == 0; } }

		// Drops the particles whose lifetime is over and sets the others' remaining lifetime.
		ImmutableList<Particle> Alive()
		{
			float now = Time.time;
			var b = ImmutableList.CreateBuilder<Particle>();
			foreach (Particle p in _particles)
			{
				if (p._death <= now) continue;
				Particle q = p;
				q.lifetime = p._death - now;
				b.Add(q);
			}
			_particles = b.ToImmutable();
			return _particles;
		}

		public int particleCount { get { return Alive().Count; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			if (!_playing) _playStart = Time.time;
			_playing = true; _paused = false;
			if (withChildren) foreach (ParticleSystem c in Children()) c.Play(false);
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			_playing = false; _paused = false;
			if (withChildren) foreach (ParticleSystem c in Children()) c.Stop(false);
		}
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren)
		{
			if (_playing) _paused = true;
			if (withChildren) foreach (ParticleSystem c in Children()) c.Pause(false);
		}
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren)
		{
			_particles = ImmutableList<Particle>.Empty;
			if (withChildren) foreach (ParticleSystem c in Children()) c.Clear(false);
		}

		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren)
		{
			if (isPlaying || particleCount > 0) return true;
			if (withChildren) foreach (ParticleSystem c in Children()) if (c.IsAlive(false)) return true;
			return false;
		}

		System.Collections.Generic.IEnumerable<ParticleSystem> Children()
		{
			foreach (ParticleSystem c in GetComponentsInChildren<ParticleSystem>())
				if (!ReferenceEquals(c, this)) yield return c;
		}

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
				Emit(transform.position, transform.forward * startSpeed, startSize, startLifetime, startColor);
		}
		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
			Emit(new Particle { position = position, velocity = velocity, size = size, lifetime = lifetime, startLifetime = lifetime, color = color });
		}
		public void Emit(Particle particle)
		{
			if (particle.lifetime <= 0f || particleCount >= maxParticles) return;
			particle._death = Time.time + particle.lifetime;
			_particles = _particles.Add(particle);
		}

		public int GetParticles(Particle[] particles)
		{
			ImmutableList<Particle> a = Alive();
			int n = System.Math.Min(a.Count, particles.Length);
			for (int i = 0; i < n; i++) particles[i] = a[i];
			return n;
		}

		// Replaces the live particles with the first size of the array; those with no lifetime left die.
		public void SetParticles(Particle[] particles, int size)
		{
			float now = Time.time;
			var b = ImmutableList.CreateBuilder<Particle>();
			for (int i = 0; i < size && i < particles.Length; i++)
			{
				Particle p = particles[i];
				if (p.lifetime <= 0f) continue;
				p._death = now + p.lifetime;
				b.Add(p);
			}
			_particles = b.ToImmutable();
		}
	}

	public class ParticleSystemRenderer : Renderer { }
}
