// Stand-in for Facebook's MiniJSON: MainLogic names the namespace and calls nothing of it.
namespace Facebook.MiniJSON
{
    public static class Json { }
}
