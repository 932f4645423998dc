/*
 * Holds a note's id, x position and timing, and has a constructor that copies all three.
 */
using UnityEngine;


public class Note
{
	public int Id;
	public float PosX;
    public float Timing;
	

	public Note(int id, float posX, float timing)
	{
		this.Id = id;
		this.PosX = posX;
        this.Timing = timing;
	}

	public Note(Note n)
	{
		this.Id = n.Id;
		this.PosX = n.PosX;
        this.Timing = n.Timing;
	}
}
