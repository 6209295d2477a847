/*
 * Looks up stage dialogues in DialogueInfo. Each stage entry holds line lists keyed either by
 * phase start/end names or by arbitrary cinematic keys. A found list is wrapped in a Dialogue,
 * which stores each line as a Data record of character ID, text and position for indexed access.
 * Both lookups return null when the stage or the key is absent.
 */
using System.Collections.Generic;
using LitJson;
using System;


namespace TELRIVIO
{
    public class DialogueInfo : BaseJsonIO<DialogueInfo>
    {
        readonly string FILE_NAME = "DialogueInfo";
        /// <summary>
        /// Phases are zero-based: phase 0 selects "Phase1Start" or "Phase1End".
        /// </summary>
        readonly string[] PHASE_Start = new string[3] { "Phase1Start", "Phase2Start", "Phase3Start" };
        readonly string[] PHASE_End = new string[3] { "Phase1End", "Phase2End", "Phase3End" };

        public DialogueInfo()
        {
            Load(FILE_NAME);
        }

         
        public Dialogue GetDialogue(string stage_id, int phase, bool isStart)
        {
            JsonData jstageData = data[stage_id];
            if (jstageData != null)
            {
                string sDIndex = string.Empty;
                try
                {
                    if (isStart)
                    {
                        sDIndex = PHASE_Start[phase];
                    }
                    else
                    {
                        sDIndex = PHASE_End[phase];
                    }
                }
                catch (System.IndexOutOfRangeException)
                {
                    // A phase outside 0 to 2 raises the caught exception and returns null instead
                    // of throwing to the caller.
                    return null;
                }
                

                if(jstageData[sDIndex]!=null)
                {
                    return new Dialogue(jstageData[sDIndex]);
                }
            }

            return null;
        }

        public Dialogue GetCinematicDialogue(string stage_id, string key)
        {
            JsonData jstageData = data[stage_id];
            if (jstageData != null)
            {
                if (jstageData[key] != null)
                {
                    return new Dialogue(jstageData[key]);
                }
            }

            return null;
            

        }
     
        public class Dialogue
        {
            List<Data> datas = new List<Data>();

            /// <summary>
            /// Each entry must be an array of at least three elements: character ID, text and
            /// position. All three are taken as strings.
            /// </summary>
            public Dialogue(JsonData loadData)
            {
                foreach (JsonData jData in loadData.GetList())
                {
                    datas.Add( new Data(
                        jData[0].ToString(), jData[1].ToString(), jData[2].ToString()
                    ));
                }
            }


            public Data GetDialogueData(int index)
            {
                // An index at or past the end returns null, while a negative index still throws
                // from the list indexer.
                if (datas.Count <= index)
                {
                    return null;
                }

                return this.datas[index];
            }


            public class Data
            {
                public string character_id;
                public string text;
                public string position;

                public Data(string id, string _text, string pos)
                {
                    this.character_id = id;
                    this.text = _text;
                    this.position = pos;
                }
            }



        }

    }






}
