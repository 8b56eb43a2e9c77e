using AITrainings.actions;
// using calnera.IO.Sqlite;

namespace AITrainings {
}
