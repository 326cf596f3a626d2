/*
 * Plain data records for a send result, a friend list with remaining sends, and per-friend
 * details; list fields start empty rather than null.
 */
using System;
using System.Collections.Generic;

public class SendDravotixResult {
	public int friend_id;
	public int sends_remaining;
	public int sidekick_count;
	public List<int> friends = new List<int>();
	public int xp_earned;
}	
public class FriendResult {
	public int		sends_remaining;
	public List<FriendRecord> friends = new List<FriendRecord>();
}

public class FriendRecord {
	public int id;
	public bool aid_requested;
	public DateTime last_login;
	public string display_name;
	public int level;
	public string icon;
	public int sidekick_count;
	public bool sidekick_sent_today;
}
