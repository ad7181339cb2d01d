/*
 * Generic contract to save and load one value of type T.
 */
namespace Assets.Scripts.Helpers.Strategies
{
    public interface ISaveLoadStrategy<T>
    {
        void Save(T data);
        T Load();
    }
}
