// Stand-in of the game's Zorro.Core.Optionable<T>: a value that may be absent.
namespace Zorro.Core;

public struct Optionable<T>
{
    public bool IsSome;

    public T Value;

    public static Optionable<T> Some(T value) => new Optionable<T> { IsSome = true, Value = value };
}
