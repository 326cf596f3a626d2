/// <summary>
/// Contract of four actions: login, logout, composer display and friend invites, each without
/// arguments.
/// </summary>
public interface SocialPlatform
{
    void Login();
    void Logout();

    void DisplayComposer();
    void InviteFriends();
}
