/*
 * Generic callback taking one result whose type implements IResult.
 */
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T: IResult;
}
