/*
 * Sort direction, and the date field that challenge results are ordered by.
 */
namespace Sydenor.Backend.Challenge.Api
{
    public enum OrderDirection
    {
        Asc,
        Desc
    }
    
    public enum OrderType
    {
        StartDateTime, 
        EndDateTime
    }
}
