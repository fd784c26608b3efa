/// <summary>
/// Holds one instance, made by the static constructor and exposed through Instance; the private
/// constructor blocks creating others.
/// </summary>
internal class GameStatusProcessor
{
    private static GameStatusProcessor instance;

    static GameStatusProcessor()
    {
        instance = new GameStatusProcessor();
        return;
    } 

    private GameStatusProcessor()
    {
        return;
    }

    public static GameStatusProcessor Instance
    {
        get
        {
            return instance;
        }
    }
}
