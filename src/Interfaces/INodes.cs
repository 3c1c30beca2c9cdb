/*
 * Declares two empty interfaces, so implementing either needs no members.
 */
namespace GenerativeDesign.Dynamo.Interfaces
{
    public interface IGate
    {
    }

    public interface IRemember
    {
    }
}
