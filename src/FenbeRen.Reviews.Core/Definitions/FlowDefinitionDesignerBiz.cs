/*
 * Accepts an uploaded flow definition as JSON, turns it into a FlowDefinition, and stores it only
 * when no stored definition clashes with it. UploadAsync chains three result-returning steps:
 * parse, conflict check, and add. The first error stops the chain and becomes the returned error
 * value. Conflicts are searched by id, then by code, then by display name plus version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Microsoft.FSharp.Core;
using Itminus.FSharpExtensions;
using Itminus.FunFlows.Funs;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Infra;
using Itminus.FunFlows.Flows;
using FenbeRen.Reviews.Core.Funs;
using FenbeRen.Reviews.Core.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenbeRen.Reviews.Core.Definitions {

    public class FlowDefinitionDesignerBiz : IFlowDefinitionDesignerBiz {
        
        private readonly IFlowDefinitionSerde _serde;
        private readonly IFlowDefinitionRepoEx _repo;

        public FlowDefinitionDesignerBiz(
            IFlowDefinitionSerde serde,
            IFlowDefinitionRepoEx repo
        ) {
            this._serde = serde;
            this._repo = repo;
        }

        /// <summary>
        /// Any exception from deserialization is swallowed and reported with the same error text as
        /// a null result. A parsed definition always has its Area overwritten with
        /// Utils.DEFINITION_AREA, whatever the JSON held.
        /// </summary>
        private FSharpResult<FlowDefinition, string> MapInputToFlowDefinition(Input_UploadFlowDefinition input) {
            var jreader = new JsonTextReader(new StringReader(input.SlnJson));
            FlowDefinition def = null;
            try {
                def = this._serde.Deserialize(jreader, nameof(FlowDefinition));
            } 
            catch {}
            if (def is null) {
                return FSharpResultFactory.ToErrResult<FlowDefinition,string>("无法反序流程定义");
            }

            def.Area = Utils.DEFINITION_AREA;

            return FSharpResultFactory.ToOkResult<FlowDefinition,string>(def);
        }

        /// <summary>
        /// When FindConflictsAsync returns any definitions, the chain fails with a message naming
        /// the first one's id. Otherwise the definition is added (second argument true) and
        /// returned as the ok value.
        /// </summary>
        public async Task<FSharpResult<FlowDefinition, string>> UploadAsync(Input_UploadFlowDefinition input) {
            // map input to flow definition
            return await MapInputToFlowDefinition(input)
                .ToTask()
                // fetch by id | code
                .SelectMany(def => FSharpResultFactory.ToOkResult<IList<FlowDefinition>, string>(this.FindConflictsAsync(def)), 
                    (def, conflicts) => new { def, conflicts })
                // check conflicts
                .SelectMany(c => (c.conflicts.Count() > 0)
                        .MustFalse($"和已有流程冲突：id={c.conflicts.FirstOrDefault()?.Id}")
                        .ToTask(),
                    (c, valid) => c
                )
                .SelectMany(c => this._repo.AddAsync(c.def, true).WithOkResult<FlowDefinition, string>(c.def),
                    (c, _) => c.def
                ); 
        }

        /// <summary>
        /// Stops at the first lookup that finds something. A match by id, or else a match by
        /// non-empty code, gives a one-element list. Only when both miss does it list every stored
        /// definition with the same DisplayName and Version. For example, a definition with a new
        /// id and code but the same name and version as a stored one still conflicts.
        /// </summary>
        private async Task<IList<FlowDefinition>> FindConflictsAsync(FlowDefinition def) {
            // id first
            var defById = await this._repo.FindAsync(def.Id);
            if (defById is not null) {
                return new List<FlowDefinition>{ defById };
            }
            if (!string.IsNullOrEmpty(def.Code)) {
                // then, code then
                var defByCode = await this._repo.FindByCodeAsync(def.Code);
                if (defByCode is not null) {
                    return new List<FlowDefinition>{ defByCode };
                }
            } 
            // last, display name and version then
            return await this._repo.ListAllAsync(q => {
                q = q.Where(d => d.DisplayName == def.DisplayName && d.Version == def.Version);
                return q;
            });            
        }
    }
}
