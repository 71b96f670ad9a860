/*
 * Declares the two operations, edit and delete, that apply to an issue.
 */
namespace MisaLio.Forum
{
    enum IssueOperation
    {
        edit,
        delete
    }
}
