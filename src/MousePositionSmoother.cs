/*
 * Keeps the last ten appended positions in a ring buffer and returns their average. create must
 * run before append, and reset restarts the count so the average covers only entries written
 * since.
 */
using UnityEngine;

public class MousePositionSmoother
{
	private static int HISTORY_NUM = 10;
	private int current_num;
	private Vector3[] history;

	public MousePositionSmoother()
	{

	}

	public void create()
	{
		history = new Vector3[HISTORY_NUM];
	}

	public Vector3 append(Vector3 current_position)
	{
		// The slot wraps modulo ten, so the eleventh call overwrites slot 0.
		this.history[this.current_num % HISTORY_NUM] = current_position;
		this.current_num++;

		int num = Mathf.Min(HISTORY_NUM, this.current_num);
		
		Vector3 sum = Vector3.zero;
        for (int i = 0; i < num; i++)
        {
            sum = sum + this.history[i];
        }
        sum = sum / num;

        return sum;
	}

	public void reset()
	{
		this.current_num = 0;
	}
}
