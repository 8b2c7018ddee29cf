namespace Undying.Weather
{
    public enum WeatherStateType
    {
        Rain,
        HeavyRain,
        Toxicfog,
        Normal,
        Default,
        Sun,
        Cloudy,
        Storm,
        Fog,
        Raining,
        PoisonFog,
        Sprinkling,
        RainingHeavily,
        Sunny,
        Rainy,
        Thundery,
        RainGoingToStart,
        RainFinishing,
        Haze
    }
}
