/*
 * Copies one homework's play settings into a flat object and serializes it to JSON, using these
 * field names as keys.
 */
using Newtonsoft.Json;

namespace Api.Types
{
    class CommitSeq
    {
        public string Type;
        public int Width;
        public bool Inline;
        public bool Eabacus;
        public bool Symmetric;
        public bool Rounding;
        public int Base;
        
        public CommitSeq(Homework currentHomework)
        {
            // Enum name of the parsed type, so an unknown game_type is sent as "Ded".
            Type = currentHomework.HomeworkType.ToString();
            // Copies the raw width field, not the Width property, so 0 stays 0 here.
            Width = currentHomework.width;
            Inline = currentHomework.inline;
            Eabacus = currentHomework.eabacus;
            Symmetric = currentHomework.symmetric;
            Rounding = currentHomework.rounding;
            Base = currentHomework.@base;
        }

        public string GetJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
