/*
 * Serves a fixed, in-memory menu in place of one fetched from a server. Each GetMenuAsync call
 * builds a new MenuResponse with five examination entries, for skills E, L, R, W and S, all in
 * NotStart status. It returns the response as an already completed task, so nothing is awaited,
 * and a caller changing the result does not affect later calls. No CommonKey is set on the
 * response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;

namespace DalnoDex.Core.Services.Examination
{
    public class DemoMenuService : IMenuService
    {
        public Task<MenuResponse> GetMenuAsync()
        {
            return Task.FromResult(new MenuResponse
            {
                ExaminationList = new System.Collections.Generic.List<ExaminationListItem> {
                    // E
                    new ExaminationListItem {
                        // Only this entry carries a ReservationId; the other four leave it unset.
                        ReservationId = "0",
                        Skill = "E",
                        ExaminationName = "Instruction",
                        PartList = new List<PartItem>
                        {
                            new PartItem {
                                // This is the only entry with several parts; each part lists its
                                // own group statement ids, and the DS part has two.
                                Part = "DS",
                                GroupStatementId = new List<string>{ "D5EC", "FTD5ES" },
                            },
                            new PartItem {
                                Part = "DW",
                                GroupStatementId = new List<string>{ "FTD5EW" },
                            },
                            new PartItem {
                                Part = "DL",
                                GroupStatementId = new List<string>{"D5EL" },
                            },
                            new PartItem {
                                Part = "DR",
                                GroupStatementId = new List<string>{ "FTD5ER" }
                            }
                        },
                        Path = "GTEC2017E",
                        TakeExamStatus = ExaminationItemStatus.NotStart,
                    },
                    // L
                    new ExaminationListItem
                    {
                        ExaminationName = "Listening",
                        Skill = "L",
                        TakeExamStatus = ExaminationItemStatus.NotStart,
                        PartList = new List<PartItem> {
                            new PartItem {
                                // L and R give their single part no group statement ids (null) and
                                // set an empty ExclusiveList, whereas E, W and S leave
                                // ExclusiveList unset.
                                Part = "L",
                                GroupStatementId = null,
                            },
                        },
                        Path = "GTEC2017L",
                        ExclusiveList = new List<string>
                        {

                        }
                    },
                    // R
                    new ExaminationListItem
                    {
                        ExaminationName = "Reading",
                        Skill = "R",
                        TakeExamStatus = ExaminationItemStatus.NotStart,
                        PartList = new List<PartItem> {
                            new PartItem
                            {
                                Part = "R",
                                GroupStatementId = null,
                            }
                        },
                        Path = "GTEC2017R",
                        ExclusiveList = new List<string>
                        {

                        }
                    },
                    // W
                    new ExaminationListItem
                    {
                        ExaminationName = "Writing",
                        Skill = "W",
                        TakeExamStatus = ExaminationItemStatus.NotStart,
                        Path = "GTEC2017W",
                        PartList = new List<PartItem> {
                            new PartItem {
                                // W and S each use a single part named after the skill, carrying
                                // three group statement ids.
                                Part = "W",
                                GroupStatementId = new List<string>
                                {
                                    "CBT-W-1008",
                                    "CBT-W-2016",
                                    "CBT-W-3008",
                                }
                            }
                        }
                    },
                    // S
                    new ExaminationListItem
                    {
                        ExaminationName = "Speaking",
                        Skill = "S",
                        TakeExamStatus = ExaminationItemStatus.NotStart,
                        Path = "GTEC2017S",
                        PartList = new List<PartItem> {
                            new PartItem {
                                Part = "S",
                                GroupStatementId = new List<string>
                                {
                                    "CBT-S-1003",
                                    "CBT-S-2003",
                                    "CBT-S-3001",
                                }
                            }
                        }
                    }
                }
            });
        }
    }
}
