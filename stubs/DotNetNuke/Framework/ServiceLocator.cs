// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System;

namespace DotNetNuke.Framework
{
    /// <summary>Hands out one shared instance of TSelf as its contract.</summary>
    public abstract class ServiceLocator<TContract, TSelf> where TSelf : TContract, new()
    {
        private static readonly Lazy<TContract> _instance = new Lazy<TContract>(() => new TSelf());

        public static TContract Instance
        {
            get { return _instance.Value; }
        }
    }
}
