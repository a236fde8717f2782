/*
 * Declares a hook that receives the name of a changed member.
 */
namespace GitLineCodeLens.Models
{
    internal interface IModel
    {
        void Changed(string name);
    }
}
