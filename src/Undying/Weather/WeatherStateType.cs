namespace Undying.Weather
{
    /// <summary>
    /// A location's weather as the weather system moves it: sunny, rain building up, raining, rain
    /// fading, and the poison haze. The readers name each state in several ways.
    /// </summary>
    public enum WeatherStateType
    {
        Sunny,
        Sun = Sunny,
        Default = Sunny,
        Normal = Sunny,
        RainGoingToStart,
        Cloudy = RainGoingToStart,
        Raining,
        // The rain is acid: people shelter from it and lose hp in it, and human enemies cough.
        ACIDRAIN = Raining,
        Rain = Raining,
        Rainy = Raining,
        RainingHeavily = Raining,
        RainFinishing,
        Storm = RainFinishing,
        HeavyRain = RainFinishing,
        Sprinkling = RainFinishing,
        Thundery = RainFinishing,
        Haze,
        Fog = Haze,
        PoisonFog = Haze,
        Toxicfog = Haze,
        超强沙尘 = Haze,
        None = Sunny,
        Wind = RainGoingToStart,
        NorthWind = RainFinishing
    }
}
