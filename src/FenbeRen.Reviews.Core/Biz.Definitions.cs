/*
 * Input records for creating a flow selection and for updating one by code or by id.
 */
namespace FenbeRen.Reviews.Core;

public record Input_NewFlowSelction(string SelectionCode, string DefinitionId)
{ }

public record Input_UpdateFlowSelectionByCode(string SelectionCode, string DefinitionId, string Note)
{ }

public record Input_UpdateFlowSelectionById(int SelectionId, string DefinitionId, string Note)
{ }
