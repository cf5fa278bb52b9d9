using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>One paid job: what kind it is, how many stops it makes, and what each stop pays.</summary>
    public sealed class JobDefinition
    {
        /// <summary>Gets the stable identifier.</summary>
        public string Id { get; set; }

        /// <summary>Gets the localisation key of the name.</summary>
        public string NameKey { get; set; }

        /// <summary>Gets what kind of job it is: a delivery, the taxi, or the fire brigade.</summary>
        public string Kind { get; set; }

        /// <summary>Gets how many stops the job makes.</summary>
        public int Stops { get; set; }

        /// <summary>Gets what one stop pays.</summary>
        public int Pay { get; set; }
    }

    /// <summary>Every job, checked.</summary>
    public sealed class JobCatalog
    {
        /// <summary>The kinds of job there are.</summary>
        public static readonly string[] Kinds = { "delivery", "taxi", "fire" };

        /// <summary>
        /// Jobs keep their insertion order, which OfKind relies on.
        /// </summary>
        private readonly List<JobDefinition> _jobs = new List<JobDefinition>();

        /// <summary>Gets every job, in the order the catalog gives them.</summary>
        public IReadOnlyList<JobDefinition> Jobs => _jobs;

        /// <summary>Gets no job; the catalog before the content is read.</summary>
        public static JobCatalog Empty => new JobCatalog();

        /// <summary>Adds one job, after checking it.</summary>
        public void Add(JobDefinition job)
        {
            // The "job." prefix is compared ordinally, so "Job.x" is refused.
            if (job == null || string.IsNullOrWhiteSpace(job.Id) || !job.Id.StartsWith("job.", StringComparison.Ordinal))
                throw new FormatException("A job needs an id (job.<name>).");
            // Ids are compared exactly; a repeat id throws instead of replacing the earlier job.
            if (_jobs.Exists(j => j.Id == job.Id)) throw new FormatException("Two jobs are '" + job.Id + "'.");
            if (string.IsNullOrWhiteSpace(job.NameKey)) throw new FormatException("Job '" + job.Id + "' needs a name.");
            // Kind must match one of Kinds exactly (lower case); a null kind is refused.
            if (Array.IndexOf(Kinds, job.Kind) < 0)
                throw new FormatException("Job '" + job.Id + "': kind '" + job.Kind + "' is not delivery, taxi or fire.");
            // Stops ranges from 1 to 10, both inclusive.
            if (job.Stops < 1 || job.Stops > 10) throw new FormatException("Job '" + job.Id + "': from 1 to 10 stops.");
            // Pay is per stop, so a job pays Stops × Pay; 0 or a negative value is refused.
            if (job.Pay < 1) throw new FormatException("Job '" + job.Id + "' must pay something.");
            _jobs.Add(job);
        }

        /// <summary>Gets a job by its id, or none.</summary>
        public JobDefinition Find(string id) => _jobs.Find(j => j.Id == id);

        /// <summary>Gets the first job of a kind, or none.</summary>
        public JobDefinition OfKind(string kind) => _jobs.Find(j => j.Kind == kind);
    }

    /// <summary>Reads jobs.json.</summary>
    public static class JobsLoader
    {
        private sealed class File
        {
            public int Version { get; set; }
            public List<JobDefinition> Jobs { get; set; }
        }

        /// <summary>Parses and checks the jobs.</summary>
        public static JobCatalog Load(string json)
        {
            // JSON text "null" is refused; a file with no "jobs" gives an empty catalogue.
            File file = JsonConvert.DeserializeObject<File>(json) ?? throw new FormatException("jobs.json is empty.");
            var catalog = new JobCatalog();
            // The first invalid job aborts the whole load.
            foreach (JobDefinition job in file.Jobs ?? new List<JobDefinition>()) catalog.Add(job);
            return catalog;
        }
    }
}
