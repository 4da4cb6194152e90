using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using Valnovan.Monitoring.Agent.Services;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Providers;
using Valnovan.Monitoring.Agent.Reflection;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using System.Linq;

namespace Valnovan.Monitoring.Agent.Services
{
    /// <summary>Provides a mechanism to manage referential instances.</summary>
    [SupportedOSPlatform("windows")]
    public class ReferentialProvider
    {
        /// <summary>Gets the executables.</summary>
        protected IEnumerable<ExecutableInstance> Executables => this.executables.Values.Where(i => i != null);

        /// <summary>Gets the packages.</summary>
        protected IEnumerable<PackageInstance> Packages => this.packages.Values.Where(i => i != null);

        /// <summary>Loads the specified subject.</summary>
        /// <param name="subject">The subject.</param>
        public void LoadInstances(SourceSubject subject)
        {
            // The subject is dereferenced here before the null-conditional check below, so a null
            // subject throws at this line.
            LoadExecutionInstance(subject.Execution);

            if (subject?.Group?.Packaging is PackagingSubject packaging)
                LoadPackagingInstance(packaging);
        }

        /// <summary>Loads the specified subject.</summary>
        /// <param name="subject">The subject.</param>
        public void LoadExecutionInstance(ExecutionSubject subject)
        {
            // The key pairs executable with program, so one file seen under two programs is stored
            // twice.
            var identifier = (subject.Executable, subject.Program);

            // The first result is kept, even a null one, so a file that failed to load is not
            // retried until the next unload.
            if (this.executables.ContainsKey(identifier))
                return;

            // A null result is stored on purpose as a negative cache entry, and the enumerating
            // properties filter it out.
            this.executables[identifier] = ExecutableInstance.TryFromFile(subject.Executable);
        }

        /// <summary>Loads the specified subject.</summary>
        /// <param name="subject">The subject.</param>
        public void LoadPackagingInstance(PackagingSubject subject)
        {
            var identifier = subject.Package;

            // Only the package name is used as the key, so a failed lookup is cached as null and
            // not retried.
            if (this.packages.ContainsKey(identifier))
                return;

            this.packages[identifier] = PackageInstance.TryFromPackage(subject.Package);
        }

        /// <summary>Unloads the instance for the specified subject.</summary>
        public void UnloadInstances()
        {
            this.executables.Clear();
            this.packages.Clear();
        }

        /// <summary>Determines whether the specified subject is loaded.</summary>
        /// <param name="subject">The subject.</param>
        /// <returns><see langword="true"/> if the subject is loaded; otherwise, <see langword="false"/>.</returns>
        public Boolean IsExecutionLoaded(ExecutionSubject subject)
        {
            var identifier = (subject.Executable, subject.Program);

            // A cached null counts as not loaded.
            return this.executables.TryGetValue(identifier, out var instance) && instance is not null;
        }

        /// <summary>Determines whether the specified subject is loaded.</summary>
        /// <param name="subject">The subject.</param>
        /// <returns><see langword="true"/> if the subject is loaded; otherwise, <see langword="false"/>.</returns>
        public Boolean IsPackagingLoaded(PackagingSubject subject)
        {
            var identifier = subject.Package;

            // Being cached is not enough: the family must match and the package must contain the
            // requested application.
            return this.packages.TryGetValue(identifier, out var instance) && instance is not null && instance.Family == subject.Family && instance.Applications.ContainsKey(subject.Application);
        }

        /// <summary>Creates the referential report.</summary>
        /// <param name="report">A source report.</param>
        /// <param name="loaded">A value indicating whether to add loaded instances.</param>
        /// <returns>The report.</returns>
        public ReferentialReport CreateReport(ActivityReport report, Boolean loaded = true)
        {
            // The executables are read fresh from every summary in the report, independent of the
            // cached entries.
            var executables = ExecutableInstance.FromFiles(
                report.Summaries
                    .Values
                    .SelectMany(c => c.Execution)
                    .Select(e => e.Executable)
            )
            .ToList();

            var packages = PackageInstance.FromSystem()
                .ToList();

            // The cached instances are merged in and then cleared, so each one goes into exactly
            // one report; with loaded set to false the cache is left untouched.
            if (loaded)
            {
                executables.AddRange(this.Executables);
                packages   .AddRange(this.Packages);

                // Clearing also drops the cached nulls, so failed lookups are tried again after a
                // report has been made.
                this.UnloadInstances();
            }

            return ReferentialReport.FromInstances(executables.ToArray(), packages.ToArray());
        }

        private readonly Dictionary<(String Executable, String Program), ExecutableInstance> executables = [];
        private readonly Dictionary<String?, PackageInstance> packages = [];
    }
}
