-- Schema of Database1.sdf (a SQLite file). The table adapters run it each time they open the
-- database, so it creates the table in a new file and leaves an existing one alone.
CREATE TABLE IF NOT EXISTS AllenamentiEseguiti (
    nome TEXT NOT NULL PRIMARY KEY,
    id_allenamento TEXT,
    nome_file TEXT,
    id_utente TEXT,
    nome_utente TEXT,
    uploaded TEXT
);
