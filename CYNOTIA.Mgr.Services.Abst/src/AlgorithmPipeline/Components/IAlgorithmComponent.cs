/*
 * Base contract for pipeline components: its static abstract members let each implementing type
 * state its key, display name and parameters type without an instance, so they can be read through
 * a generic type parameter.
 */
using System;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Components;

public interface IAlgorithmComponent
{
    static abstract string TypeKey { get; }

    static abstract string DisplayName { get; }

    static abstract Type ParametersType { get; }
}
