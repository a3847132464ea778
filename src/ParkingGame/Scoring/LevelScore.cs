using System.Collections;
using ParkingGame.Gameplay;
using UnityEngine;

namespace ParkingGame.Scoring
{
	/// <summary>
	/// Scores the run's time: elapsed time plus penalties. Three stars within the level's best
	/// time, two within the default time limit, one beyond it. Points are 1000 per star plus 10
	/// per second left under the default time limit.
	/// </summary>
	public class LevelScore : IScore
	{
		private bool isCalculated;

		public int StarCount { get; protected set; }
		public int finalScore { get; protected set; }
		public float ScoredTime { get; protected set; }
		public bool isFirst { get; set; }
		public bool isHighscore { get; set; }

		public virtual void CalculatePoints()
		{
			isCalculated = true;
			GameManager gameManager = GameManager.Instance;
			ScoredTime = gameManager.ElapsedTime + gameManager.PenaltyTime;

			if (ScoredTime <= gameManager.BestTime)
			{
				StarCount = 3;
			}
			else if (ScoredTime <= gameManager.TimeLimitDefault)
			{
				StarCount = 2;
			}
			else
			{
				StarCount = 1;
			}

			finalScore = StarCount * 1000 + Mathf.RoundToInt(Mathf.Max(0, gameManager.TimeLimitDefault - ScoredTime) * 10);
		}

		/// <summary>
		/// Calls Sample with the vehicle on each frame of play, until the points are calculated or
		/// another score replaces this one.
		/// </summary>
		protected void SampleVehicleDuringPlay()
		{
			GameManager.Instance.StartCoroutine(SampleRoutine());
		}

		private IEnumerator SampleRoutine()
		{
			GameManager gameManager = GameManager.Instance;
			do
			{
				yield return null;
				if (gameManager.GameState == GameState.Playing && gameManager.Vehicle != null)
				{
					Sample(gameManager.Vehicle, Time.deltaTime);
				}
			}
			while (!isCalculated && gameManager.Score == this);
		}

		protected virtual void Sample(Vehicle vehicle, float deltaTime)
		{
		}
	}

	/// <summary>
	/// For a clock that counts down: stars by the share of the time limit left (two thirds or more:
	/// three, a third or more: two, less: one), and 100 points per second left.
	/// </summary>
	public class ReverseTimeScore : LevelScore
	{
		public override void CalculatePoints()
		{
			base.CalculatePoints();
			float timeLimit = GameManager.Instance.TimeLimit;
			float timeLeft = Mathf.Max(0, timeLimit - ScoredTime);

			if (timeLeft >= timeLimit * 2 / 3)
			{
				StarCount = 3;
			}
			else if (timeLeft >= timeLimit / 3)
			{
				StarCount = 2;
			}
			else
			{
				StarCount = 1;
			}

			finalScore = Mathf.RoundToInt(timeLeft * 100);
		}
	}

	/// <summary>
	/// Adds to the time score 10 points per unit of distance the vehicle slid sideways during play.
	/// </summary>
	public class DriftLevelScore : LevelScore
	{
		private float driftDistance;

		public DriftLevelScore()
		{
			SampleVehicleDuringPlay();
		}

		protected override void Sample(Vehicle vehicle, float deltaTime)
		{
			driftDistance += Mathf.Abs(Vector3.Dot(vehicle.Rigidbody.velocity, vehicle.transform.right)) * deltaTime;
		}

		public override void CalculatePoints()
		{
			base.CalculatePoints();
			finalScore += Mathf.RoundToInt(driftDistance * 10);
		}
	}

	/// <summary>
	/// Takes from the time score 100 points per unit of speed changed beyond a comfortable
	/// acceleration during play (never below zero).
	/// </summary>
	public class ComfortScore : LevelScore
	{
		private const float ComfortableAcceleration = 3f;

		private Vector3 lastVelocity;
		private bool hasLastVelocity;

		private float discomfort;

		public ComfortScore()
		{
			SampleVehicleDuringPlay();
		}

		protected override void Sample(Vehicle vehicle, float deltaTime)
		{
			Vector3 velocity = vehicle.Rigidbody.velocity;
			if (hasLastVelocity && deltaTime > 0)
			{
				float acceleration = (velocity - lastVelocity).magnitude / deltaTime;
				discomfort += Mathf.Max(0, acceleration - ComfortableAcceleration) * deltaTime;
			}
			lastVelocity = velocity;
			hasLastVelocity = true;
		}

		public override void CalculatePoints()
		{
			base.CalculatePoints();
			finalScore = Mathf.Max(0, finalScore - Mathf.RoundToInt(discomfort * 100));
		}
	}
}
