/*
 * An empty public class whose parameterless constructor does nothing.
 */
using System;
using System.IO.IsolatedStorage;

namespace BestGoogleReader
{
    #region Class
    public class Converter
    {
        public Converter()
        {
            
        }
    }
    #endregion Class
}
