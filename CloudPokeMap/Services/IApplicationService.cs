/*
 * Interface with one parameterless Exit call for implementations to provide.
 */
namespace CloudPokeMap.Services
{
    public interface IApplicationService
    {
        void Exit();
    }
}
