// Stand-in for the CSkin form-skin library (not served): the program only names its namespace.
namespace CSkin
{
}
