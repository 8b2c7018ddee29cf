namespace Undying.Weather
{
    /// <summary>
    /// A location's weather as the weather system moves it: sunny, rain building up, raining, rain
    /// fading, and the poison haze.
    /// </summary>
    public enum WeatherStateType
    {
        Sunny,
        RainGoingToStart,
        Raining,
        // The rain is acid: people shelter from it and lose hp in it, and human enemies cough.
        ACIDRAIN = Raining,
        RainFinishing,
        Haze,
        超强沙尘,
        None,
        Wind,
        NorthWind
    }
}
