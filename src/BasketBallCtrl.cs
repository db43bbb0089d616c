/*
 * Runs a timed basketball round and keeps the best score in PlayerPrefs. BallIn and the OnPlaying
 * coroutine share the score, timer and playing flag. While idle, a ball going in only starts a
 * 90-second round. During a round, each new ball adds points by shot distance. When the timer runs
 * out, the score is compared with the stored top score and the round ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BasketBallCtrl : MonoBehaviour
{
	const float One_Game_Time = 90;


	public RealTimeUI timeUI;
	public RealNumberUI curScoreUI;
	public RealNumberUI topScoreUI;



	int m_Score;
	int m_TopScore;
	float m_GameTimer;
	bool m_IsPlaying;
	GameObject m_LastBall;


	void Start()
	{
		m_TopScore = PlayerPrefs.GetInt("VeldeTorBasketballTopScore", 0);
		topScoreUI.NumberValue = m_TopScore;
	}

	void Update()
	{
	}



	public void BallIn(float distance, GameObject ball)
	{
		// The ball that starts a round scores nothing and isn't recorded as m_LastBall.
		if (m_IsPlaying == false)
		{
			Reset();
			// StartCoroutine runs OnPlaying up to its first yield at once, so m_IsPlaying is
			// already true when BallIn returns.
			StartCoroutine(OnPlaying());
		}
		else if (ball != m_LastBall)
		{
			m_LastBall = ball;

			// For example, a distance of 300 scores 3, 200 scores 2, and 100 costs a point, which
			// the clamp below keeps from going under 0.
			int deltaScore = -1;
			if (distance > 250)
				deltaScore = 3;
			else if (distance > 120)
				deltaScore = 2;

			m_Score = Mathf.Clamp(m_Score + deltaScore, 0, 999);
			curScoreUI.NumberValue = m_Score;
			curScoreUI.GetComponent<PlayMakerFSM>().SendEvent("Shake");
		}
	}


	void OnEnable()
	{
		if (m_IsPlaying)
			StartCoroutine(OnPlaying());
	}

	void Reset()
	{
		m_GameTimer = One_Game_Time;
		m_Score = 0;
		m_IsPlaying = false;
	}



	IEnumerator OnPlaying()
	{
		m_IsPlaying = true;
		timeUI.GetComponent<PlayMakerFSM>().SendEvent("Shake");

		while (m_IsPlaying)
		{
			m_GameTimer -= Time.deltaTime;
			// Only a strictly higher score replaces and saves the top score; setting m_IsPlaying
			// false ends the loop after this frame.
			if (m_GameTimer <= 0)
			{
				if (m_Score > m_TopScore)
				{
					m_TopScore = m_Score;
					topScoreUI.NumberValue = m_TopScore;
					PlayerPrefs.SetInt("VeldeTorBasketballTopScore", m_TopScore);
					topScoreUI.GetComponent<PlayMakerFSM>().SendEvent("Shake");
				}

				m_GameTimer = 0;
				m_Score = 0;
				curScoreUI.NumberValue = 0;

				m_IsPlaying = false;
				timeUI.TimeValue = (int)m_GameTimer;
			}
			else
			{
				// Adding one makes the display count down from 90 to 1: a timer of 89.3 shows 90,
				// and 0.4 shows 1.
				timeUI.TimeValue = (int)m_GameTimer + 1;
			}

			yield return new WaitForEndOfFrame();
		}

		timeUI.GetComponent<PlayMakerFSM>().SendEvent("Shake");
	}
}
