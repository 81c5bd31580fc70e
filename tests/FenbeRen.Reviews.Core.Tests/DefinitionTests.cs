/*
 * Tests against a host from TestHost.StartAsync. Definition upload must store the sample flow and
 * refuse bad or conflicting JSON. Flow selections, which tie a document-kind code to a definition
 * id, must be added, updated and removed, and invalid requests must be refused with domain error
 * codes. The tests expect the started host to already hold the reimbursement-v1 definition and a
 * selection for DocKind.
 */
using FenbeRen.Reviews.Core.Definitions;
using Itminus.FunFlows.Storages;
using Microsoft.FSharp.Core;
using ReviewsExample;
using static FenbeRen.Reviews.Core.Tests.TestHost;

namespace FenbeRen.Reviews.Core.Tests;

public class DefinitionTests
{
    [Fact]
    public async Task Upload_StoresTheDefinitionInTheReviewsArea()
    {
        await using var h = await StartAsync();

        var stored = await h.Get<IFlowDefinitionRepo>().GetByIdAsync("reimbursement-v1");

        // The stored copy is expected to carry Utils.DEFINITION_AREA, and the sample flow has four
        // funs.
        Assert.Equal(Utils.DEFINITION_AREA, stored!.Area);
        Assert.Equal(4, stored.Funs.Count);
    }

    [Fact]
    public async Task Upload_RefusesBadJsonAndConflicts()
    {
        await using var h = await StartAsync();
        var designer = h.Get<IFlowDefinitionDesignerBiz>();
        // Local helper that wraps raw JSON in the upload input, so each case below fits on one
        // line.
        Task<FSharpResult<Itminus.FunFlows.Definitions.FlowDefinition, string>> Upload(string json) => designer.UploadAsync(new Input_UploadFlowDefinition(json));

        // Unparsable JSON fails with this exact message rather than throwing.
        Assert.Equal("无法反序流程定义", (await Upload("{ 不是 JSON")).ErrorValue);
        // Re-uploading the sample, which the host already holds, counts as a conflict, and so does
        // reusing its Code under another Id.
        Assert.Contains("和已有流程冲突", (await Upload(SampleFlow.Json)).ErrorValue);
        Assert.Contains("和已有流程冲突", (await Upload("""{ "Id": "other", "Code": "reimbursement" }""")).ErrorValue);
        // DisplayName 报销审批 with Version 1 conflicts, but the same name with Version 2 is accepted.
        Assert.Contains("和已有流程冲突", (await Upload("""{ "Id": "other", "Code": "other", "DisplayName": "报销审批", "Version": 1 }""")).ErrorValue);
        Assert.True((await Upload("""{ "Id": "other", "Code": "other", "DisplayName": "报销审批", "Version": 2 }""")).IsOk);
    }

    [Fact]
    public async Task Selections_MapADocKindToADefinition()
    {
        await using var h = await StartAsync();
        var biz = h.Get<IFlowSelectionBiz>();
        var repo = h.Get<IFlowSelectionRepo>();
        // A second definition, v2, gives the update below another valid target.
        await h.Get<IFlowDefinitionDesignerBiz>().UploadAsync(new Input_UploadFlowDefinition("""{ "Id": "v2", "Code": "v2" }"""));

        var added = (await biz.AddAsync(new Input_NewFlowSelction("差旅单", "reimbursement-v1"))).ResultValue;
        Assert.Equal("reimbursement-v1", (await repo.FindByCodeAsync("差旅单"))!.DefinitionId);

        // The asserts read fields of the object that AddAsync returned, so updates are expected to
        // change that same stored instance in place.
        await biz.UpdateAsync(new Input_UpdateFlowSelectionById(added.Id, "v2", "按编号"));
        Assert.Equal(("v2", "按编号"), (added.DefinitionId, added.Note));
        await biz.UpdateAsync(new Input_UpdateFlowSelectionByCode("差旅单", "reimbursement-v1", "按编码"));
        Assert.Equal(("reimbursement-v1", "按编码"), (added.DefinitionId, added.Note));

        // Removing by id drops the new selection, and removing by DocKind drops the one the host
        // started with, which leaves the repo empty.
        await biz.RemoveAsync(added.Id);
        Assert.Null(await repo.FindByCodeAsync("差旅单"));
        await biz.RemoveAsync(DocKind);
        Assert.Empty(await repo.ListAllAsync(q => q));
    }

    [Fact]
    public async Task Selections_RefuseUnknownOrDuplicateOnes()
    {
        await using var h = await StartAsync();
        var biz = h.Get<IFlowSelectionBiz>();

        // Expected codes: a duplicate code, or a missing selection on remove, gives 400; an
        // unknown definition, or a missing selection on update, gives 404.
        AssertErr(await biz.AddAsync(new Input_NewFlowSelction(DocKind, "reimbursement-v1")), "400", "已经存在");
        AssertErr(await biz.AddAsync(new Input_NewFlowSelction("差旅单", "无此定义")), "404", "流程定义不存在");
        AssertErr(await biz.UpdateAsync(new Input_UpdateFlowSelectionByCode(DocKind, "无此定义", "")), "404", "流程定义不存在");
        AssertErr(await biz.UpdateAsync(new Input_UpdateFlowSelectionById(99, "reimbursement-v1", "")), "404", "不存在(Id=99)");
        AssertErr(await biz.UpdateAsync(new Input_UpdateFlowSelectionByCode("差旅单", "reimbursement-v1", "")), "404", "不存在(Code=差旅单)");
        AssertErr(await biz.RemoveAsync(99), "400", "不存在(Id=99)");
        AssertErr(await biz.RemoveAsync("差旅单"), "400", "不存在(Code=差旅单)");
    }
}
