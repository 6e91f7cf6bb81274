/*
 * Names four task statuses; an unassigned value is Idle, since it is the zero member.
 */
namespace Telrino.Models {
    public enum TaskStatus {
        Idle,
        Running,
        Completed,
        Error
    }
}
