namespace Synevan.Bible.DataObjects.Auth;

/// <summary>The signed-in reader; registered once for the app, nothing reads it yet.</summary>
public class User
{
}
