/*
 * Plain holder that pairs a quip id with a tracked transform and the sending enemy's data.
 */
using UnityEngine;

public class QuipData
{
	public string quipId;

	public Transform trackableSource;

	public EnemyData senderData;
}
