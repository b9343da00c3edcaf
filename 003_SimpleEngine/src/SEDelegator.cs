namespace SimpleEngine
{
    /// <summary>
    /// A Delegator simply lets you call an arbitrary object method
    /// for each SEProcess cycle / tick / slot / etc. While simple,
    /// I think one side effects could be compared to calling 
    /// 'LocalUpdate()' virtual method for each of game objects in an
    /// overriden Update() method, however, here we dont need any
    /// wrappers (interface method derivations/overrides) or
    /// memberwise function pointers. Just use Delegator.
    /// </summary>
    public class SEDelegator : SEProcessable
    {
        protected SEDelegate func = null;
        protected object arg = null;

        public SEDelegator(SEDelegate _func)
        {
            func = _func;
            arg = null;
        }
        public SEDelegator(SEDelegate _func, object _arg)
        {
            func = _func;
            arg = _arg;
        }
        public override bool Process(long now)
        {
            // After End() the delegate is not called.
            if (terminated)
                return true;

            func(arg);
            return true;
        }
    }
}
