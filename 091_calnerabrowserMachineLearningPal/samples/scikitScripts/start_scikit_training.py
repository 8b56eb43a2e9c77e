"""Trains the pixel classifier of the machine-learning palette (started by MLPythonJob).

Call: start_scikit_training.py -o train -s <settings.json>. The settings name the files the job
wrote: feature_file (uint32 samples per entry, uint32 entries, then float32 entry by entry),
label_file (uint32 count, then uint32 labels; 0 marks an unused entry, class k is k + 1) and
config_file (the training's JSON settings), and the files to write: model_file (an ONNX model
with input "float_input" [N, samples] and outputs label and probabilities, the config stored in
its metadata under "calnera_ml_config") and feature_importances_file (JSON). Status goes to stdout
as "calnera:key=value" lines: progress (increments adding up to 100), error, success.
"""
import argparse
import json
import sys

import numpy as np

CONFIG_METADATA_KEY = "calnera_ml_config"


def report(key, value):
    print("calnera:%s=%s" % (key, value), flush=True)


def read_training_data(feature_file, label_file):
    with open(feature_file, "rb") as f:
        samples, entries = np.frombuffer(f.read(8), dtype="<u4")
        features = np.frombuffer(f.read(), dtype="<f4", count=int(samples) * int(entries))
    features = features.reshape(int(entries), int(samples))
    with open(label_file, "rb") as f:
        count = int(np.frombuffer(f.read(4), dtype="<u4")[0])
        labels = np.frombuffer(f.read(), dtype="<u4", count=count)
    used = labels[:entries] > 0
    return features[used], labels[:entries][used].astype(np.int64) - 1


def random_forest_to_onnx(forest, sample_count):
    """The forest as one ai.onnx.ml TreeEnsembleClassifier averaging the trees' class shares."""
    from onnx import TensorProto, helper

    classes = [int(c) for c in forest.classes_]
    attrs = {name: [] for name in (
        "nodes_treeids", "nodes_nodeids", "nodes_featureids", "nodes_values", "nodes_modes",
        "nodes_truenodeids", "nodes_falsenodeids", "class_treeids", "class_nodeids", "class_ids",
        "class_weights")}
    for tree_id, estimator in enumerate(forest.estimators_):
        tree = estimator.tree_
        for node in range(tree.node_count):
            leaf = tree.children_left[node] == -1
            attrs["nodes_treeids"].append(tree_id)
            attrs["nodes_nodeids"].append(node)
            attrs["nodes_featureids"].append(0 if leaf else int(tree.feature[node]))
            attrs["nodes_values"].append(0.0 if leaf else float(tree.threshold[node]))
            attrs["nodes_modes"].append("LEAF" if leaf else "BRANCH_LEQ")
            attrs["nodes_truenodeids"].append(0 if leaf else int(tree.children_left[node]))
            attrs["nodes_falsenodeids"].append(0 if leaf else int(tree.children_right[node]))
            if leaf:
                shares = tree.value[node][0] / tree.value[node][0].sum()
                for class_index, share in enumerate(shares):
                    attrs["class_treeids"].append(tree_id)
                    attrs["class_nodeids"].append(node)
                    attrs["class_ids"].append(class_index)
                    attrs["class_weights"].append(float(share) / len(forest.estimators_))
    node = helper.make_node("TreeEnsembleClassifier", ["float_input"], ["label", "probabilities"],
                            domain="ai.onnx.ml", classlabels_int64s=classes, post_transform="NONE",
                            **attrs)
    graph = helper.make_graph(
        [node], "calnera_pixel_classifier",
        [helper.make_tensor_value_info("float_input", TensorProto.FLOAT, [None, sample_count])],
        [helper.make_tensor_value_info("label", TensorProto.INT64, [None]),
         helper.make_tensor_value_info("probabilities", TensorProto.FLOAT, [None, len(classes)])])
    return helper.make_model(graph, opset_imports=[helper.make_opsetid("", 13),
                                                   helper.make_opsetid("ai.onnx.ml", 1)])


def train(settings):
    model_name = settings.get("model_name", "RandomForest")
    if model_name != "RandomForest":
        raise ValueError("Model %s cannot be trained by this script." % model_name)
    features, labels = read_training_data(settings["feature_file"], settings["label_file"])
    if len(np.unique(labels)) < 2:
        raise ValueError("Training needs labelled pixels of at least two classes.")
    report("progress", 10)

    from sklearn.ensemble import RandomForestClassifier
    forest = RandomForestClassifier(n_estimators=int(settings.get("number_of_estimators", 100)),
                                    oob_score=True, n_jobs=-1, random_state=0)
    forest.fit(features, labels)
    report("progress", 60)

    model = random_forest_to_onnx(forest, features.shape[1])
    config_file = settings.get("config_file")
    if config_file:
        with open(config_file, encoding="utf-8") as f:
            config = f.read()
        if config:
            entry = model.metadata_props.add()
            entry.key, entry.value = CONFIG_METADATA_KEY, config
    with open(settings["model_file"], "wb") as f:
        f.write(model.SerializeToString())
    importances_file = settings.get("feature_importances_file")
    if importances_file:
        with open(importances_file, "w", encoding="utf-8") as f:
            json.dump({"featureImportances": [float(v) for v in forest.feature_importances_],
                       "OOB": float(forest.oob_score_)}, f)
    report("progress", 30)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("-o", "--operation", required=True)
    parser.add_argument("-s", "--settings", required=True)
    args = parser.parse_args()
    try:
        with open(args.settings, encoding="utf-8") as f:
            settings = json.load(f)
        if args.operation != "train":
            raise ValueError("Unknown operation: %s" % args.operation)
        train(settings)
    except Exception as exc:  # reported to the job, which fails the training
        report("error", str(exc).replace("\n", "\\n"))
        return 1
    report("success", 1)
    return 0


if __name__ == "__main__":
    sys.exit(main())
