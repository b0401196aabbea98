#!/bin/sh
sqlite3 app.dll < databasensr.sql
