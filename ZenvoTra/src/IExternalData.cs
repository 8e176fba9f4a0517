namespace ZenvoTra
{
    public interface IExternalData
    {
        /**
         * push data from CAT-LIB
         **/
        void Push(object target, string type);
    }
}
