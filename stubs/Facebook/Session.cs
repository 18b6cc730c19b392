// Stand-in for the Facebook.Client SDK's Session, which the Oz part signs out of. This app signs in
// through FacebookClient, never through a Session, so the active session holds no token and logging
// it out has nothing to drop.
using System.Threading.Tasks;

namespace Facebook
{
    public sealed class Session
    {
        private static readonly Session active = new Session();

        public static Session ActiveSession { get { return active; } }

        public string CurrentAppId { get; set; }

        public Task LogoutAsync() { return Task.CompletedTask; }
    }
}
