using System;

namespace CaldeDor.Diagnostics
{
    /// <summary>
    /// A named logger that writes errors to standard error.
    /// </summary>
    public class Log
    {
        private readonly string name;

        private Log(string name)
        {
            this.name = name;
        }

        public static Log GetLogger<T>()
        {
            return new Log(typeof(T).Name);
        }

        public void Error(Exception ex)
        {
            Console.Error.WriteLine("ERROR {0}: {1}: {2}", name, ex.GetType().Name, ex.Message);
        }
    }
}
