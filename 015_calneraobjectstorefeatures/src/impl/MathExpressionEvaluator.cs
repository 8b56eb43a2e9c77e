/*
 * Evaluates a formula's named parameters and its object-navigation functions for one root object,
 * as the pair of NCalc handlers that the formula descriptor attaches to an Expression. A stack of
 * object ids holds the object in focus. The constructor pushes the root. Parent, Child and
 * Reference each push another id, evaluate their inner argument, then pop that id again. Each
 * parameter lookup reads the feature value of the object on top of the stack, creates the feature
 * instance on first use, and caches the value per object id and parameter name for the evaluator's
 * lifetime.
 */
using calnera.ImageAbstraction;
using NCalc;
using NCalc.Domain;
using NCalc.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.features.impl
{
    internal class MathExpressionEvaluator
	{
        /// <summary>
        /// Keyed by formula parameter name; ToDictionary throws if two descriptors share a
        /// parameter name.
        /// </summary>
        private Dictionary<string, MathFeatureDescriptorWithIndex<IFeature>> features;
        /// <summary>
        /// Value cache from object id to parameter name to value; NaN results are cached as well.
        /// </summary>
        private Dictionary<long, Dictionary<string,double>> objectValues = new Dictionary<long, Dictionary<string, double>>();
        private IFeatureContext context;
        /// <summary>
        /// The top of the stack is the object whose features are read. It is never empty, because
        /// the root pushed in the constructor is never popped.
        /// </summary>
        private Stack<long> objectStack = new Stack<long>();
        private CancellationToken token;

        public MathExpressionEvaluator(MathFeatureDescriptorWithIndex<IFeature>[] features, IFeatureContext context, long objectId, CancellationToken token)
        {
            this.features = features.ToDictionary(f => f.Parameter, f => f);
            this.context = context;
            objectStack.Push(objectId);
            this.token = token;
        }

        private long ObjectId { get => objectStack.Peek(); }
            
        /// <summary>
        /// Handles Parent(expr[, tag][, index]), Child(expr[, tag][, index]) and Reference(id,
        /// expr). The inner expression is evaluated only after the target id is pushed, so
        /// parameters inside it resolve against that object. The finally blocks restore the
        /// previous focus even if evaluation throws. Other function names leave args untouched.
        /// </summary>
        internal void OnEvaluateFunction(string name, FunctionEventArgs args)
        {
            switch (name)
            {
                case "Parent":
                    {
                        ExtractParentChildTagAndIndex(args, out var parentTag, out var parentIndex);
                        var parentId = LoadParent(ObjectId, parentTag, parentIndex);
                        // The lookup returns 0 when no matching object exists; the result is then
                        // NaN and the inner expression is never evaluated.
                        if (parentId == 0)
                        {
                            args.Result = double.NaN;
                            return;
                        }
                        objectStack.Push(parentId);
                        try
                        {
                            args.Result = args.Parameters.Evaluate(0);
                        }
                        finally
                        {
                            objectStack.Pop();
                        }
                        break;
                    }

                case "Child":
                    {
                        ExtractParentChildTagAndIndex(args, out var childTag, out var childIndex);
                        var childId = LoadChild(ObjectId, childTag, childIndex);
                        if (childId == 0)
                        {
                            args.Result = double.NaN;
                            return;
                        }
                        objectStack.Push(childId);
                        try
                        {
                            args.Result = args.Parameters.Evaluate(0);
                        }
                        finally
                        {
                            objectStack.Pop();
                        }
                        break;
                    }

                case "Reference":
                    {
                        // No existence check is made here; with id 0, parameter lookups inside the
                        // inner expression yield NaN through OnEvaluateParameter.
                        var newObjId = Convert.ToInt64(args.Parameters.Evaluate(0));
                        objectStack.Push(newObjId);
                        try
                        {
                            args.Result = args.Parameters.Evaluate(1);
                        }
                        finally
                        {
                            objectStack.Pop();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// With two arguments, the second is either an index or a tag. Parent(x, 2) gives index 2,
        /// while Parent(x, 'A') fails Convert.ToInt32 and is taken as a tag with index 0. A string
        /// such as '3' still converts and becomes index 3. With three arguments, the second is the
        /// tag and the third the index. With one argument, tag stays null and index 0.
        /// </summary>
        private void ExtractParentChildTagAndIndex(FunctionEventArgs args, out string tag, out int index) 
        {
            tag = null;
            index = 0;

            if (args.Parameters.Count == 2)
            {
                try
                {
                    index = Convert.ToInt32(args.Parameters.Evaluate(1));
                }
                catch
                {
                    tag = Convert.ToString(args.Parameters.Evaluate(1));
                    index = 0;
                }
            }
            if (args.Parameters.Count == 3)
            {
                tag = Convert.ToString(args.Parameters.Evaluate(1));
                index = Convert.ToInt32(args.Parameters.Evaluate(2));
            }
        }

        /// <summary>
        /// The index selects among the parent ids sorted ascending, and a negative index counts
        /// from the end. With three parents, -1 becomes 2, the largest id; -4 becomes -1 and
        /// returns 0; 3 also returns 0. With a tag, only parents carrying a tag of exactly that
        /// name are counted.
        /// </summary>
        private long LoadParent(long id, string tag, int index)
        {
            long[] parents = Array.Empty<long>();

            if (string.IsNullOrEmpty(tag))
            {
                parents = context.GetCommands().GetParentIds(ObjectId).ToArray();
            }
            else
            {
                parents = context.GetCommands().GetParentIds(ObjectId).ToArray();
                parents = parents.Where(p => context.GetCommands().GetTags(p).Any(t => t.Name == tag)).ToArray();
            }

            if (index < 0)
            {
                index = parents.Length + index;
                if (index < 0)
                {
                    return 0;
                }
            }
            if (index >= parents.Length)
            {
                return 0;
            }
            return parents.Order().Skip(index).FirstOrDefault();
        }

        private long LoadChild(long id, string tag, int index) 
        {
            long[] children;
                
            // Without a tag, all direct children are taken. With a tag, children come from a store
            // query scoped to the object's document scope and limited to this parent and that tag.
            // Index handling below follows the same rules as LoadParent.
            if (string.IsNullOrEmpty(tag))
            {
                children = context.GetCommands().GetChildrenIds(ObjectId).ToArray();
            } 
            else
            {
                var doc = context.GetDocumentScope(id);
                var ss = context.GetCommands().GetScopeID(doc);
                var selection = new FindObjectIdSelection() { ScopeId = ss, ParentIds = new long[] { ObjectId }, Tags = new string[] { tag } };
                children = ObjectStoreHelper.FindObjectIds(context.Store, selection).ToArray();
            }
            if (index < 0)
            {
                index = children.Length + index;
                if (index < 0)
                {
                    return 0;
                }
            }
            if (index >= children.Length)
            {
                return 0;
            }
            return children.Order().Skip(index).FirstOrDefault();
        }

        internal void OnEvaluateParameter(string name, ParameterEventArgs args)
        {
            if (features.TryGetValue(name, out var feat))
            {
                var id = ObjectId;
                // Id 0 can arrive here through Reference; it yields NaN without touching the
                // store.
                if (id == 0)
                {
                    args.Result = double.NaN;
                    return;
                }
                if (!objectValues.TryGetValue(id, out var dict))
                {
                    dict = new Dictionary<string, double>();
                    objectValues[id] = dict;
                }
                if (!dict.TryGetValue(name, out var value))
                {
                    // A null instance is stored as NaN, so later uses of the same name on the same
                    // object do not call CreateInstance again.
                    var instance = feat.Feature.CreateInstance(context, id, token);
                    if (instance != null)
                    {
                        value = instance.GetDoubleValue(feat.Index);
                    }
                    else
                    {
                        value = double.NaN;
                    }
                    dict[name] = value;
                }
                args.Result = value;
            }
        }
    }
}
