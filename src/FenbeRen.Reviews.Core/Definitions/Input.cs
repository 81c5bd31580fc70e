/*
 * Carries an uploaded flow definition as its raw JSON text.
 */
namespace FenbeRen.Reviews.Core.Definitions
{
    public record Input_UploadFlowDefinition(string SlnJson);
}
