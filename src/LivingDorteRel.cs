/*
 * Serializable save records for street lamps and huts, plus the message, request and response
 * shapes exchanged with the local chat model. The chat classes name their fields after the
 * chat-completions JSON keys they stand for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    [Serializable]
    public sealed class StreetLamp062
    {
        /// <summary>
        /// village and serviceBuilding start at -1 until assigned, and a new lamp starts enabled
        /// with condition 100.
        /// </summary>
        public int id, cell, village = -1, serviceBuilding = -1;
        public StreetLampKind062 kind;
        public float fuel, condition = 100, paidUntil;
        public bool enabled = true;
    }

    [Serializable]
    public class Hut { public int id,cell,footprintWidth=1,footprintDepth=1;public string name;public float food,wood,preserved,hearth;public float hp=100;public int level=1,village=-1;
        public bool disasterDamaged061,launchSite061;
        public int archiveSectors; public bool archiveCarriage;public int moneyStage;public float marketBalance;public bool moneyReady;public string currencyName;public int themeEra;public string themeRole;public int archiveModern;public float transportFuel;public float facilityFood;public float facilityWater;public float windowPaidUntil062,productionHeatUntil062;public int windowEnergyKind062,facilityUses,facilityProduced,catalogTool,proceduralShape,archivePractice,archiveMetal,bronzeTools,ironProduced,ironTools;public bool bloomery;public int archiveRecipes,archiveSupplies,archiveEngineering;public int bronzeProduced,bricksProduced;public int archiveAdvanced;public bool archiveCultivation,kiln,firedPottery,brickReinforced;public int copperProduced,copperTools;public int heritage;public List<int> furnishings=new List<int>();public List<float> marketAxes=new List<float>();public bool market;public int marketTrades;public float marketFood,marketWood,marketStone,marketSticks,marketWool;}
    [Serializable]
    public class VillageMessage
    {
        /// <summary>
        /// role and content are the two keys every chat message carries.
        /// </summary>
        public string role;
        public string content;

        public VillageMessage(string role, string content)
        {
            this.role = role;
            this.content = content;
        }
    }

    [Serializable]
    public class VillageChatOptions { public bool enable_thinking; }

    [Serializable]
    public class VillageChatRequest
    {
        /// <summary>
        /// The defaults ask for one non-streamed reply of at most 160 tokens, with the template's
        /// thinking option turned off through chat_template_kwargs.
        /// </summary>
        public string model = "dorterel-local";
        public List<VillageMessage> messages = new List<VillageMessage>();
        public int max_tokens = 160;
        public float temperature = 0.65f;
        public bool stream;
        public VillageChatOptions chat_template_kwargs = new VillageChatOptions();
    }

    [Serializable]
    public class VillageChatChoice { public VillageMessage message; }

    /// <summary>
    /// choices is an array, and each reply is read from a choice's message.
    /// </summary>
    [Serializable]
    public class VillageChatResponse { public VillageChatChoice[] choices; }
}
