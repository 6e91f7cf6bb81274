/*
 * Names three transaction states; an unassigned value is Started, since it is the zero member.
 */
namespace Telrino.Events {
    public enum LoadBalancedTransactionState {
        Started,
        Completed,
        Errored
    }
}
