// Stand-in for the Vungle advertising SDK: there are no adverts here.
public static class Vungle
{
	public static bool isAdvertAvailable() => false;
	public static void playAdWithOptions() { }
}
