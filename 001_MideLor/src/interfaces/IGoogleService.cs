namespace MideLor.interfaces
{
    public interface IGoogleService
    {
        /// <summary>
        /// Answered separately by each platform.
        /// </summary>
        bool GoogleServiceAvailable(); //Platform/Google Müssen auf jeder Plattform einzeln gebaut werden und implementiert werden (in Android-> ADMOB Core)         
    }
}
