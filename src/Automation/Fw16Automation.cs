/*
 * Declares a delegate type whose targets take an EcrCtrl and return nothing.
 */
namespace Draveren.Automation
{
    internal delegate void LocalInitDelegate(EcrCtrl ecr);
}
