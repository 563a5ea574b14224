/*
 * Models an active-tracker survey question and its possible answers, read from JSON with
 * Newtonsoft. Answers point to follow-up questions by id. The linked Question objects and the root
 * context are ignored by JSON, so calling code must fill them in. Selections are stored as answer
 * ids and matched against PossibleAnswers when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Landedor.ApiClient.Model.ActiveTracker
{
    public class Answer
    {
        [JsonProperty("answer_id")]
        public string Id { get; protected set; }

        [JsonProperty("answer_value")]
        public string Value { get; protected set; }

        [JsonProperty("answer_text")]
        public string Text { get; protected set; }

        [JsonProperty("is_free_text")]
        public bool IsFreeText { get; protected set; }

        [JsonProperty("next_question_id")]
        public string NextQuestionId { get; protected set; }

        /// <summary>
        /// This is never filled from JSON, because only NextQuestionId comes from the payload. It
        /// stays null until code sets it.
        /// </summary>
        [JsonIgnore] 
        public Question NextQuestion { get; set; }
    }

    public class Question
    {
        [JsonProperty("question_id")]
        public string Id { get; protected set; }

        [JsonProperty("question_text")]
        public string Text { get; set; }

        [JsonProperty("is_primary_question")]
        public bool IsPrimaryQuestion { get; protected set; }

        [JsonProperty("question_type")] 
        public QuestionTypes Type { get; set; }

        [JsonProperty("possible_answers")]
        public List<Answer> PossibleAnswers { get; protected set; }

        [JsonIgnore] 
        public IEnumerable<Answer> SelectedAnswers
        {
            get
            {
                if(SelectedAnswerIds == null) return null;

                // Needs PossibleAnswers to be non-null whenever ids exist. Results keep the order
                // of PossibleAnswers, ids with no matching answer are dropped, and duplicate ids
                // don't repeat an answer.
                return PossibleAnswers.Where(a => SelectedAnswerIds.Contains(a.Id));
            }
            // Assigning null clears the ids. Other answers are stored only by Id, so the getter
            // returns them only if they also appear in PossibleAnswers.
            set => SelectedAnswerIds = value?.Select(a => a.Id)?.ToList();
        }

        [JsonIgnore] 
        public Answer RootSelectedAnswer { get; set; }

        [JsonIgnore]
        public QuestionTypes RootQuestionType { get; set; }

        [JsonIgnore]
        public Question RootQuestion { get; set; }

        // ReSharper disable once MemberCanBePrivate.Global
        [JsonProperty("selected_answers")]
        public List<string> SelectedAnswerIds { get; protected set; }

        [JsonProperty("freeform_text")]
        public List<FreeformText> FreeformText { get; set; }
    }
}
